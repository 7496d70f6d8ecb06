/*
 * Converts an IButtonNotifications reference to and from a single stub id on the wire. On the
 * server side, Encode writes the stub id behind the value, which must be a proxy; on the other
 * side it writes the id of a stub that is created or reused for the local object. Decode reads the
 * id back, giving a proxy on the server side or the local instance behind an existing stub
 * otherwise.
 */
using System.IO;

namespace Ixvera.IFace.Peripheralsi
{
public static class ButtonNotificationsMarshaller
{
	public static int SizeOf(IButtonNotifications value)
	{
		// The size never depends on the value, because only an id is written.
		return Ixvera.Proglibs.Ipc2.FundamentalProperties.StubIdSize;
	}

	public static void Encode(BinaryWriter toSend, IButtonNotifications buttonNotifications, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
	{
		if (ch.IsServer)
		{
			Ixvera.Proglibs.Ipc2.IProxy proxy = buttonNotifications as Ixvera.Proglibs.Ipc2.IProxy;
			toSend.Write(proxy.StubId);
			return;
		}

		Ixvera.Proglibs.Ipc2.IStub stub = ch.GetOrCreateStub(buttonNotifications, typeof(IButtonNotifications), (key, id, handler) =>
		{
			return brokers.Peripheralsi.MakeButtonNotificationsStub(key, id, handler, brokers, buttonNotifications);
		});
		toSend.Write(stub.Id);
	}

	public static IButtonNotifications Decode(BinaryReader data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
	{
		IButtonNotifications buttonNotifications = null;

		// The id is read before the side is checked, so both branches consume the same four bytes
		// that Encode wrote.
		int id = data.ReadInt32();
		if (ch.IsServer)
		{
			buttonNotifications = (ch.GetOrCreateProxy(id, (stubId, handler) =>
			{
				return brokers.Peripheralsi.MakeButtonNotificationsProxy(stubId, handler, brokers);
			}) as IButtonNotifications);
		}
		else
		{
			Ixvera.Proglibs.Ipc2.IStub stub = ch.GetStub(id);
			buttonNotifications = brokers.Peripheralsi.GetButtonNotificationsInstance(stub);
		}

		return buttonNotifications;
	}

}
}
