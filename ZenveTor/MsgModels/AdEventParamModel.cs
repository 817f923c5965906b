/*
 * Four get-only ad strings; unlike the event models, it lacks IEventParamModel.
 */
namespace ZenveTor.MsgModels
{
    public class AdEventParamModel
    {
        public string ADPlatform { get; }
        public string ADType { get; }
        public string ADStatus { get; }
        public string ADSource { get; }
    }
}
