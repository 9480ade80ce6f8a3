/*
 * A message carrying a BattleInfo payload after a 44-byte header, accepted only when the header's
 * command equals the single publish code.
 */
using Garvetra.Absoc;
using Garvetra.Bom.Net.Battle;

namespace Garvetra.Bom.Net.Battle.Commands
{
  public class BattleSequenceUpdateCommand : SocketCommand
  {
    public const uint PUBLISH = BATTLE_INFO;

    private const int HEADER_SIZE = 44;
    private const uint BATTLE_INFO = 0x22800010u;

    public BattleSequenceUpdateCommand() : base() {
      BattleInfo = new BattleInfo();
    }

    // 受信経路はセントラルからの配信のみとなっているので、
    // Response は定義しない。
    public BattleInfo BattleInfo { get; private set; }

    /// <summary>
    /// Covers the payload alone; the header is checked separately, so a full message needs
    /// HEADER_SIZE + Size bytes.
    /// </summary>
    public override uint Size {
      get { return BattleInfo.Size; }
    }

    /// <summary>
    /// Reads the header first, then the payload only if enough bytes remain and the command
    /// matches; the mismatch paths reset the header. The consumed count is returned only when
    /// Header.Command ends positive, else 0.
    /// </summary>
    public override int Deserialize(byte[] buffer, int offset, int length) {
      int temp_size = 0;
      if ((length - offset - temp_size) >= HEADER_SIZE) {
        temp_size += Header.Deserialize(buffer, offset + temp_size, length);
        if (temp_size > 0) {
          if ((length - offset - temp_size) >= Size) {
            if (Header.Command == BATTLE_INFO) {
              temp_size += BattleInfo.Deserialize(buffer, offset + temp_size, length);
            } else {
              Header.Reset();
            }
          } else {
            Header.Reset();
          }
        }
      }
      return (Header.Command > 0) ? temp_size : 0;
    }

    /// <summary>
    /// The payload is written only when Header.Command equals PUBLISH; otherwise just the header's
    /// bytes are counted.
    /// </summary>
    public override int Serialize(byte[] buffer, int offset) {
      int temp_size = 0;
      if (buffer.Length - offset - temp_size >= HEADER_SIZE) {
        temp_size += Header.Serialize(buffer, offset + temp_size);
        if (buffer.Length - offset - temp_size >= Size) {
          if (Header.Command == BATTLE_INFO) {
            temp_size += BattleInfo.Serialize(buffer, offset + temp_size);
          }
        }
      }
      return temp_size;
    }
  }
}
