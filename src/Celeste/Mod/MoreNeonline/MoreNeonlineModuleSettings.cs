/*
 * A single switch that turns the cycling label-outline colour on or off.
 */
using Monocle;

namespace Celeste.Mod.MoreNeonline
{
    public class MoreNeonlineModuleSettings : EverestModuleSettings
    {
        public bool EnableLabelPhaseEffect { get; set; } = true;
    }
}
