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
			_penProperties[InternalPenType.LivePen2] = new Dictionary<InternalPropertyID, IProperty>();
			
			_penProperties[InternalPenType.LivePen2][InternalPropertyID.Name] = new AthenaNameProperty();
			_penProperties[InternalPenType.LivePen2][InternalPropertyID.ShipmentMode] = new AthenaShipmentModeProperty();
			_penProperties[InternalPenType.LivePen2][InternalPropertyID.BtOn] = new AthenaBtOnProperty();
			_penProperties[InternalPenType.LivePen2][InternalPropertyID.BtDisc] = new AthenaBtDiscProperty();
			_penProperties[InternalPenType.LivePen2][InternalPropertyID.Time] = new AthenaTimeProperty();
			_penProperties[InternalPenType.LivePen2][InternalPropertyID.BluetoothAddress] = new AthenaBtAddressProperty();
			_penProperties[InternalPenType.LivePen2][InternalPropertyID.LeftHand] = new AthenaLeftHandProperty();
			_penProperties[InternalPenType.LivePen2][InternalPropertyID.EncryptionEnabled] = new AthenaEncryptionEnabledProperty();
			_penProperties[InternalPenType.LivePen2][InternalPropertyID.Hardware] = new AthenaHardwareProperty();
			
			
			//Emulator pen properties
			_penProperties[InternalPenType.ApcPen] = new Dictionary<InternalPropertyID, IProperty>();
			
			// Emulator and Quabenor use the same handler classes for shared settings, but each
			// type gets its own instances.
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.Name] = new GenericPenNameProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.Time] = new GenericPenTimeProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.BtOn] = new ApcBtOnProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.BtDisc] = new ApcDiscAllowedProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.Phone] = new GenericPenUserPhoneProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.Email] = new GenericPenUserEmailProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.ProductName] = new GenericPenProductNameProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.WakeUpTime] = new ApcWakeUpProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.Hardware] = new HardwareProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.ApplicationSoftware] = new ApplicationSoftwareProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.ParameterSoftware] = new ParameterSoftwareProperty();
			_penProperties[InternalPenType.ApcPen][InternalPropertyID.CustomizationSoftware] = new CustomizationSoftwareProperty();
			

			//Quabenor pen properties
			_penProperties[InternalPenType.QuabenorPen] = new Dictionary<InternalPropertyID, IProperty>();
			
			_penProperties[InternalPenType.QuabenorPen][InternalPropertyID.Name] = new GenericPenNameProperty();
			_penProperties[InternalPenType.QuabenorPen][InternalPropertyID.Time] = new GenericPenTimeProperty();
			_penProperties[InternalPenType.QuabenorPen][InternalPropertyID.Phone] = new GenericPenUserPhoneProperty();
			_penProperties[InternalPenType.QuabenorPen][InternalPropertyID.Email] = new GenericPenUserEmailProperty();
			_penProperties[InternalPenType.QuabenorPen][InternalPropertyID.ProductName] = new GenericPenProductNameProperty();
			// Only Quabenor has License; asking any other type for it throws the
			// unsupported-function fault.
			_penProperties[InternalPenType.QuabenorPen][InternalPropertyID.LicenseKey] = new QuabenorPenLicenseProperty();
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
				throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
			
			if (!_penProperties[type].ContainsKey(propertyId))
				throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
			
			return _penProperties[type][propertyId];
		}
	}
}
