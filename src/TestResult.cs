namespace RalleTra
{
    /// <summary>
    /// Result of a test routine
    /// </summary>
    public class TestResult
    {
        /// <summary>
        /// Starts as failed until a routine sets it true.
        /// </summary>
        public bool Successful = false;
        /// <summary>
        /// Empty, not null, by default.
        /// </summary>
        public string ErrorMessage = "";
    }
}
