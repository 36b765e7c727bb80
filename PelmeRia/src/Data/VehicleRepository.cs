/*
 * Base for vehicle storage. AddVehicle refuses a null or empty RegNr, the table key, before
 * handing off to DoAddVehicle.
 */
namespace PelmeRia.Data {
    using System.Collections.Generic;

    public abstract class VehicleRepository {
        public bool AddVehicle(Vehicle vehicle) {
            if (string.IsNullOrEmpty(vehicle.RegNr)) {
                return false;
            }

            return DoAddVehicle(vehicle);
        }

        public abstract bool DoAddVehicle(Vehicle vehicle);

        public abstract Vehicle GetVehicleByRegNr(string regNr);

        public abstract List<Vehicle> GetAllVehicles();

        public abstract bool VehicleExists(string regNr);

        public abstract bool UpdateVehicle(Vehicle vehicle);

        public abstract bool DeleteVehicle(string regNr);
    }
}
