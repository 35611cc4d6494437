/*
 * Maps rebranded pen types to the pen type they are built on, using a singleton dictionary filled
 * once on first access. PropertyFactory calls IsVirtual and then GetRealEquivalent before its own
 * table lookup.
 */
using System.Collections.Generic;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
	/// <summary>
	/// Maps virtual pens onto their real counterparts
	/// </summary>
	internal class VirtualPens
	{
		private static VirtualPens _instance;

		private Dictionary<InternalPenType, InternalPenType> _virtualPenMappings;

		private VirtualPens()
		{
			_virtualPenMappings = new Dictionary<InternalPenType, InternalPenType>();
			
			// The mapping is one step: the type GetRealEquivalent returns is not checked again.
			_virtualPenMappings[InternalPenType.TigerPen] = InternalPenType.LivePen2;
			_virtualPenMappings[InternalPenType.ProfessionalPen] = InternalPenType.LivePen2;
		}

		public static VirtualPens Instance
		{
			get
			{
				//Thread safety can be ignored, since the instance is never disposed until program termination
				return _instance ?? (_instance = new VirtualPens());
			}
		}

		/// <summary>
		/// Check if the pen type is virtual
		/// </summary>
		public bool IsVirtual(InternalPenType penType)
		{
			return _virtualPenMappings.ContainsKey(penType);
		}

		/// <summary>
		/// Get corresponding real pen type for the virtual pen type provided
		/// </summary>
		public InternalPenType GetRealEquivalent(InternalPenType penType)
		{
			// The dictionary indexer throws KeyNotFoundException for an unmapped type, so callers
			// check IsVirtual first.
			return _virtualPenMappings[penType];
		}
	}
}
