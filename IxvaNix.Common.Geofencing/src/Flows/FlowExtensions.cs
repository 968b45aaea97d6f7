/*
 * Adds a fluent way to put a preliminary check in front of an algorithm's IsMatch query.
 */
namespace IxvaNix.Common.Geofencing.Flows
{
    public static class FlowExtensions
    {
        public static IDetectionAlgorithm AddIsMatchPreliminaryCheck(this IDetectionAlgorithm algorithm, IDetectionAlgorithm preliminaryCheck)
        {
            return new IsMatchPreliminaryCheckLogicFlow(preliminaryCheck, algorithm);
        }
    }
}
