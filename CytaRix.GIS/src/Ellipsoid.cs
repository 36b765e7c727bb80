/*
 * Holds an ellipsoid's id, name, radius and eccentricity value as set by the constructor, with no
 * validation or derived quantities.
 */
namespace CytaRix.GIS
{
    public class Ellipsoid
    {
        public Ellipsoid(int iId, string strName, double radius, double ecc)
        {
            Id = iId;
            Name = strName;
            Radius = radius;
            Ecc = ecc;
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public double Ecc { get; set; }
        public double Radius { get; set; }
    }
}
