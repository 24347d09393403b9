/*
 * Intraday modes; an unset field holds Bars, not None, and Second and Seconds differ.
 */
namespace Talrotro.FunctionBuilder.Model.Enumerations
{
    public enum FbIntradayModeEnum
    {
        Bars,
        Calendar,
        Event,
        IntradayHoursAndMinutes,
        IntradayHoursAndMinutesAndSeconds,
        IntradayRelatedFunction,
        Minute,
        None,
        Second,
        Seconds,
        Tick
    }
}
