/*
 * Lists the sequence kinds IF, ELSE, ELIF and EQU.
 */
namespace EPCommon.Model
{
    public enum SequenceType
    {
        IF,
        ELSE,
        ELIF,
        EQU,
    }
}
