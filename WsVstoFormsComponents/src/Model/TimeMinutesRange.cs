namespace WsVsto.Forms.Components.Model
{
    /// <summary>
    /// Busy minutes within one hour, from From up to To (0-60).
    /// </summary>
    public class TimeMinutesRange
    {
        public static readonly TimeMinutesRange Full = new TimeMinutesRange(0, 60);

        public TimeMinutesRange(int from, int to)
        {
            From = from;
            To = to;
        }

        public int From { get; }

        public int To { get; }
    }
}
