/*
 * Rendering modes from software (0, the default) through mixed to hardware.
 */
namespace Torritix.CommandUpdate.Utilities
{
    public enum GraphicsPerformanceModes
    {
        SoftwareRendering,
        MixedRendering,
        HardwareRendering,
    }
}
