namespace Zoo.Models
{
    /// <summary>
    /// One entry of a model's change log: the property name with its value before and after.
    /// </summary>
    public class Change
    {
        /// <summary>
        /// While set, the setters and collection handlers of every model log nothing.
        /// </summary>
        public static bool TrackingOff { get; set; }

        public string Key { get; set; }
        public string OriginalValue { get; set; }
        public string CurrentValue { get; set; }
    }
}
