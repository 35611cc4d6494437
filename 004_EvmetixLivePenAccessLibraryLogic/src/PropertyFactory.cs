/*
 * Resolves a pen property ID to the handler object for the connected pen, or throws an
 * unsupported-function fault. A singleton holds a two-level table, pen type then property ID,
 * built once on first access. A lookup first asks VirtualPens to replace a rebranded pen type with
 * the type it is built on, then reads the table, so rebranded models share the Evmetix handlers
 * without rows of their own.
 */
using System.Collections.Generic;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
	/// <summary>
	/// Creates pen properties appropriate to the connected pen.
	/// </summary>
	internal class PropertyFactory
	{
		private static PropertyFactory _instance;

		/// <summary>
		/// A property missing from a type's inner dictionary means that pen cannot read or change
		/// it. Handlers are created once here, and the same instance is returned on every call for
		/// that pen type and property.
		/// </summary>
		private Dictionary<InternalPenType, Dictionary<InternalPropertyID, IProperty>> _penProperties;
		
		private PropertyFactory()
		{
			// Only the three pen types below are keys; any other type not mapped by VirtualPens
			// fails the lookup.
			_penProperties = new Dictionary<InternalPenType, Dictionary<InternalPropertyID, IProperty>>();
			
			//Athena pen properties
			_penProperties[InternalPenType.Evmetix] = new Dictionary<InternalPropertyID, IProperty>();
			
			_penProperties[InternalPenType.Evmetix][InternalPropertyID.PenName] = new AthenaNameProperty();
			_penProperties[InternalPenType.Evmetix][InternalPropertyID.ShipmentMode] = new AthenaShipmentModeProperty();
			_penProperties[InternalPenType.Evmetix][InternalPropertyID.BluetoothTurnedOn] = new AthenaBtOnProperty();
			_penProperties[InternalPenType.Evmetix][InternalPropertyID.BluetoothDisconnectAllowed] = new AthenaBtDiscProperty();
			_penProperties[InternalPenType.Evmetix][InternalPropertyID.PenTime] = new AthenaTimeProperty();
			_penProperties[InternalPenType.Evmetix][InternalPropertyID.BluetoothAddress] = new AthenaBtAddressProperty();
			_penProperties[InternalPenType.Evmetix][InternalPropertyID.LeftHand] = new AthenaLeftHandProperty();
			_penProperties[InternalPenType.Evmetix][InternalPropertyID.EncryptionEnabled] = new AthenaEncryptionEnabledProperty();
			_penProperties[InternalPenType.Evmetix][InternalPropertyID.PenHardwareVersion] = new AthenaHardwareProperty();
			
			
			//Emulator pen properties
			_penProperties[InternalPenType.Emulator] = new Dictionary<InternalPropertyID, IProperty>();
			
			// Emulator and Quabenor use the same handler classes for shared settings, but each
			// type gets its own instances.
			_penProperties[InternalPenType.Emulator][InternalPropertyID.PenName] = new GenericPenNameProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.PenTime] = new GenericPenTimeProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.BluetoothTurnedOn] = new ApcBtOnProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.BluetoothDisconnectAllowed] = new ApcDiscAllowedProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.UserPhone] = new GenericPenUserPhoneProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.UserEmail] = new GenericPenUserEmailProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.ProductName] = new GenericPenProductNameProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.WakeUp] = new ApcWakeUpProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.PenHardwareVersion] = new HardwareProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.ApplicationSoftwareVersion] = new ApplicationSoftwareProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.ParameterSoftwareVersion] = new ParameterSoftwareProperty();
			_penProperties[InternalPenType.Emulator][InternalPropertyID.CustomizationSoftwareVersion] = new CustomizationSoftwareProperty();
			

			//Quabenor pen properties
			_penProperties[InternalPenType.Quabenor] = new Dictionary<InternalPropertyID, IProperty>();
			
			_penProperties[InternalPenType.Quabenor][InternalPropertyID.PenName] = new GenericPenNameProperty();
			_penProperties[InternalPenType.Quabenor][InternalPropertyID.PenTime] = new GenericPenTimeProperty();
			_penProperties[InternalPenType.Quabenor][InternalPropertyID.UserPhone] = new GenericPenUserPhoneProperty();
			_penProperties[InternalPenType.Quabenor][InternalPropertyID.UserEmail] = new GenericPenUserEmailProperty();
			_penProperties[InternalPenType.Quabenor][InternalPropertyID.ProductName] = new GenericPenProductNameProperty();
			// Only Quabenor has License; asking any other type for it throws the
			// unsupported-function fault.
			_penProperties[InternalPenType.Quabenor][InternalPropertyID.License] = new QuabenorPenLicenseProperty();
		}

		public static PropertyFactory Instance
		{
			get
			{
				//Thread safety can be ignored since instance is never disposed until termination
				return _instance ?? (_instance = new PropertyFactory());
			}
		}

		/// <summary>
		/// Get a pen's property object
		/// </summary>
		internal IProperty GetPropertyObject(InternalPropertyID propertyId, BasicPen pen)
		{
			// Example: a PanbitEvmetix pen asking for PenName resolves to Evmetix and gets the
			// AthenaNameProperty instance, while a Quabenor pen asking for ShipmentMode passes
			// the type check but fails the property check.
			InternalPenType type = pen.GetPenType();
			
			// The remapping must come before the table checks, because rebranded types are not
			// keys in _penProperties and would be reported as unsupported.
			if (VirtualPens.Instance.IsVirtual(type))
			{
				type = VirtualPens.Instance.GetRealEquivalent(type);
			}

			// The log shows the resolved type, not the pen's own type.
			PAFLogger.Info(string.Format("Getting property {0} for pen type {1}", propertyId, type));

			// A missing pen type and a missing property raise the same fault, so callers cannot
			// tell them apart.
			if (!_penProperties.ContainsKey(type))
				throw ErrorFactory.CreateFaultException(PEN_ERROR.PEN_ERROR_UNSUPPORTED_FUNCTION);
			
			if (!_penProperties[type].ContainsKey(propertyId))
				throw ErrorFactory.CreateFaultException(PEN_ERROR.PEN_ERROR_UNSUPPORTED_FUNCTION);
			
			return _penProperties[type][propertyId];
		}
	}
}
