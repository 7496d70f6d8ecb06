/*
 * Provides WSD print settings: enable flag, metadata version, addresses and instance ID.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	public interface IWsdPrintSettings
	{		
		bool GetEnabled();
		int GetMetaDataVersion();
		string GetEndPointReferenceAddress();
		string GetXAddress();
		int GetWsdInstanceId();
	}
}
