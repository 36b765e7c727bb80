/*
 * Plain holder for a driver's id, name, mobile phone number and group.
 */
namespace PelmeRia.Data {
    public class DriverInfo {
        public int DriverId { get; set; }
        public string DriverName { get; set; }
        public string MobilePhoneNo { get; set; }
        public DriverGroup DriverGroup { get; set; }
    }
}
