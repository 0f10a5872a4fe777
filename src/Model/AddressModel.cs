/*
 * Holds one address as settable properties; although it derives from ObservableObject, these
 * auto-properties raise no change notifications themselves.
 */
using MvvmHelpers;

namespace TELVETO.Model
{
    public class AddressModel : ObservableObject
    {
        public long? Id { get; set; }
        public string AddressLabel { get; set; }
        public string GPSCoOrdinate { get; set; }
        public string Name { get; set; }
        public string StreetName { get; set; }
        public string DoorCode { get; set; }
        public string FloorNo { get; set; }
        public string ZIPCode { get; set; }
        public string HomePhone { get; set; }
    }
}
