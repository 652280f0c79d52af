/*
 * Names the three answer layouts a step's answer_type string can select.
 */
namespace Core.Manipulation
{
    public enum AnswerType
    {
        ButtonList,
        ButtonGroup,
        Button3DPointer
    }
}
