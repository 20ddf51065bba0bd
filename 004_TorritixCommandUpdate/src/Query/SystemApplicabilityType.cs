/*
 * Applicability scope: Platform (0, the default) or Config.
 */
namespace Torritix.CommandUpdate.Query
{
    public enum SystemApplicabilityType
    {
        Platform,
        Config
    }    
}
