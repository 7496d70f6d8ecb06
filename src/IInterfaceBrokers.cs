/*
 * Supplies the InterfaceBroker that the marshallers receive alongside each connection.
 */
namespace Ixvera.IFace.Peripheralsi
{
	public interface IInterfaceBrokers
	{
		 InterfaceBroker Peripheralsi
		{
			get; 
		}
    
	}
}
