/*
 * Distinguishes the two kinds of image an action point can carry, Before and After.
 */
namespace FenreTor.AppService.RestServices.ActionPoints
{
    public enum ActionPointImageType
    {
        Before,
        After
    }
}
