/*
 * Holds one pen's ink: pen id, format and version fields, the ordered InkItems list, finishing
 * pidget info and a private dictionary of pen properties keyed by PenPropertyID. AddPenProperty is
 * internal and rejects duplicate ids, while SetPenProperty adds or overwrites. Readers get copies:
 * a new Value per lookup and a new dictionary per PenProperties call.
 */
using System.Collections.Generic;
using System.Linq;
using Evmetix.Live.Common;

namespace Evmetix.Live.Ink {
    public class InkData {
        public PenId PenId { get; set; }
        public StrokesFormat StrokesFileVersion { get; set; }
        public byte MajorVersion { get; internal set; }
        public byte MinorVersion { get; internal set; }
        Dictionary<PenPropertyID, Value> penProperties = new Dictionary<PenPropertyID, Value>();

        public InkData() {
            InkItems = new List<InkItem>();
            FinishingPidgetInfo = new FinishingPidgetInfo();
        }

        public List<InkItem> InkItems { get; set; }
        public FinishingPidgetInfo FinishingPidgetInfo { get; set; }


        internal void AddPenProperty( PenPropertyID propertyId, Value value ) {
            // Dictionary.Add throws ArgumentException if the id is already present.
            penProperties.Add( propertyId, value );
        }

        public Value GetPenProperty( PenPropertyID propertyID ) {
            // Throws KeyNotFoundException for an absent id, so check HasPenProperty first; the
            // returned Value is a new wrapper around the same stored object.
            return new Value( penProperties[propertyID] );
        }

        public void SetPenProperty( PenPropertyID propertyID, Value value ) {
            penProperties[propertyID] = value;
        }

        public bool HasPenProperty( PenPropertyID propertyID ) {
            return penProperties.ContainsKey( propertyID );
        }

        public Dictionary<PenPropertyID, Value> PenProperties {
            get {
                // Builds a new dictionary on each call, so adding or removing entries in it leaves
                // the stored properties unchanged, though the Value instances are shared.
                var propertyDict = penProperties.ToDictionary( entry => entry.Key, entry => entry.Value );

                return propertyDict;
            }
        }
    }
}
