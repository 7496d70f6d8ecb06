/*
 * Converts an IPeripheralsStateNotifications reference to and from a single stub id. On the server
 * side, Encode writes the stub id of the proxy it is given. Elsewhere it writes the id of a stub
 * created or reused for the local object. Decode reads that id and returns a proxy on the server
 * side, or otherwise the instance behind the matching local stub.
 */
using System.IO;

namespace Ixvera.IFace.Peripheralsi
{
public static class PeripheralsStateNotificationsMarshaller
{
	public static int SizeOf(IPeripheralsStateNotifications value)
	{
		// The size is fixed at one stub id, whatever the value.
		return Ixvera.Proglibs.Ipc2.FundamentalProperties.StubIdSize;
	}

	public static void Encode(BinaryWriter toSend, IPeripheralsStateNotifications peripheralsStateNotifications, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
	{
		if (ch.IsServer)
		{
			Ixvera.Proglibs.Ipc2.IProxy proxy = peripheralsStateNotifications as Ixvera.Proglibs.Ipc2.IProxy;
			// The value must be a proxy here, because its StubId is what identifies it to the
			// other side.
			toSend.Write(proxy.StubId);
			return;
		}

		Ixvera.Proglibs.Ipc2.IStub stub = ch.GetOrCreateStub(peripheralsStateNotifications, typeof(IPeripheralsStateNotifications), (key, id, handler) =>
		{
			return brokers.Peripheralsi.MakePeripheralsStateNotificationsStub(key, id, handler, brokers, peripheralsStateNotifications);
		});
		toSend.Write(stub.Id);
	}

	public static IPeripheralsStateNotifications Decode(BinaryReader data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
	{
		IPeripheralsStateNotifications peripheralsStateNotifications = null;

		// Read before branching, matching the single id written by Encode.
		int id = data.ReadInt32();
		if (ch.IsServer)
		{
			peripheralsStateNotifications = (ch.GetOrCreateProxy(id, (stubId, handler) =>
			{
				return brokers.Peripheralsi.MakePeripheralsStateNotificationsProxy(stubId, handler, brokers);
			}) as IPeripheralsStateNotifications);
		}
		else
		{
			Ixvera.Proglibs.Ipc2.IStub stub = ch.GetStub(id);
			peripheralsStateNotifications = brokers.Peripheralsi.GetPeripheralsStateNotificationsInstance(stub);
		}

		return peripheralsStateNotifications;
	}

}
}
