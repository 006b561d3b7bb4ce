/*
 * Anything that can be found by an address string.
 */
namespace Galnefen.AssetManagement
{
	public interface IAddressable
	{
		string address { get; set; }
	}
}
