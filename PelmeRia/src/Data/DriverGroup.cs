namespace PelmeRia.Data {
    public class DriverGroup {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The group spinner on the login screen shows this text.
        /// </summary>
        public override string ToString() {
            return Name;
        }
    }
}
