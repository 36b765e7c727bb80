/*
 * Vehicle record; ToString shows "[ABC123] - Van" when RegNr is set and only Name otherwise.
 */
namespace PelmeRia.Data {
    public class Vehicle {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string RegNr { get; set; }

        public override string ToString() {
            if (!string.IsNullOrEmpty(RegNr)) {
                return string.Format("[{0}] - {1}", RegNr, Name);
            }

            return Name;
        }
    }
}
