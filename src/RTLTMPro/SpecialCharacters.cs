/*
 * Names special characters as enum members valued by their character code points.
 */
namespace RTLTMPro
{
    public enum SpecialCharacters
    {
        /// <summary>
        /// The char literal is stored as its integer value, 0x200C.
        /// </summary>
        ZeroWidthNoJoiner = '\u200C',
    }
}
