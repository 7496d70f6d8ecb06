/*
 * Provides SNMP settings as individual getters: enable flags, v1/v2c communities, authorisations,
 * the v3 engine ID and per-MIB switches.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;
using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{
	public interface ISnmpSettings
	{		
		bool GetEnabled();
		bool GetJobMibEnabled();
		bool GetV1V2cEnabled();
		bool GetV1V2cWriteAccessEnabled();
		/// <summary>
		/// Lists are sent through CommunitiesMarshaller and AuthorisationsMarshaller.
		/// </summary>
		List<Community> GetV1V2cCommunities();
		List<Authorisation> GetAuthorisations();
		string GetV3EngineId();
		bool GetIxveraMibEnabled();
		bool GetCanonMibEnabled();
		bool GetPpmPpgMibEnabled();
	}
}
