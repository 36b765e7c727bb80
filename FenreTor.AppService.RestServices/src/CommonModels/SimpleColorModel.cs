/*
 * Red, green and blue components held as plain ints, with no range enforced here.
 */
namespace FenreTor.AppService.RestServices.CommonModels
{
    public class SimpleColorModel
    {
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
    }
}
