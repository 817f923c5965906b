/*
 * Marks the event-specific payload held in ZenveTorParamModel.EventParam ("ep").
 */
namespace ZenveTor.MsgModels
{
    public interface IEventParamModel
    {
    }
}
