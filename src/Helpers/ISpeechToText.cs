namespace RenveTec.Helpers
{
    /// <summary>
    /// Speech recognizer of the device. On iOS the partial and final results are also sent through
    /// MessagingCenter as identifier + "_part" and identifier + "_end".
    /// </summary>
    public interface ISpeechToText
    {
        Task<string> SpeechToTextAsync(string identifier);
    }
}
