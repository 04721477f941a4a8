/*
 * Platform service that turns the screen; the platform head registers it as a dependency.
 */
namespace XamarinFormsApp
{
    public interface IOrientationService
    {
        void Landscape();
        void Portrait();
    }
}
