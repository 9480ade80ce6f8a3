/*
 * One-byte matching group kind; EMPTY, value 0, is its only member.
 */
namespace Garvetra.Bom.Net.Matching
{
    /// <summary>
    /// マッチンググループの種類(1バイト)
    /// </summary>
    public enum MatchingGroupType : byte
    {
        EMPTY,
    }
}
