/*
 * Holds the path RopcgMiddleware answers on, compared ordinally and case-sensitively.
 */
namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg
{
    public class RopcgOptions
    {
        public string TokenPath { get; set; }
    }
}
