/*
 * Component that keeps an address string in a serialized field and exposes it as
 * IAddressable.address.
 */
namespace Galnefen.AssetManagement
{
	using UnityEngine;

	public class AddressableMonoBehaviour : MonoBehaviour, IAddressable
	{

		#region Fields

		[DisableInInspector] 
		[SerializeField] string _address;

		#endregion // Fields

		#region IAddressable

		public string address { get { return _address; } set { _address = value; } }

		#endregion // IAddressable

	}

}
