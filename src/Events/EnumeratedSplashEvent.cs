/*
 * Prism event carrying which splash to act on and whether to show it. The data class has a
 * parameterless constructor for property initializers and a two-argument one that sets both
 * values.
 */
using Talrotro.FunctionBuilder.UI.Enumerations;
using Microsoft.Practices.Prism.Events;

namespace Talrotro.FunctionBuilder.UI.Events
{
    public class EnumeratedSplashEvent: CompositePresentationEvent<EnumeratedSplashEventData>
    {
    }

    public class EnumeratedSplashEventData
    {
        public EnumeratedSplashEventData()
        {
        }

        public EnumeratedSplashEventData(SplashEnum splash, bool doShow)
        {
            Splash = splash;
            DoShow = doShow;
        }

        public SplashEnum Splash { get; set; }
        public bool DoShow { get; set; }
    }
}
