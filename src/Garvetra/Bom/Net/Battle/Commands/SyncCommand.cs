/*
 * Handles a sync exchange in which the Sync request is just a header and the SyncResult answer
 * carries one BattleInfo record. Size, Serialize and Deserialize branch on Header.Command, so the
 * command decides whether BattleInfo is read or written at all.
 */
namespace Garvetra.Bom.Net.Battle.Commands
{
  public class SyncCommand : Garvetra.Absoc.SocketCommand
  {
    public const uint REQUEST = Garvetra.Bom.Net.Battle.Command.Sync;
    public const uint PUBLISH = Garvetra.Bom.Net.Battle.Command.SyncResult;

    public SyncCommand()
    {
      this.BattleInfo = new BattleInfo();
    }

    public BattleInfo BattleInfo { get; private set; }

    /// <summary>
    /// 0 for Sync and unknown commands; BattleInfo.Size for SyncResult.
    /// </summary>
    public override uint Size
    {
      get
      {
        return
          (uint)Garvetra.Bom.Net.Battle.Command.Sync == this.Header.Command ? 0 :
          (uint)Garvetra.Bom.Net.Battle.Command.SyncResult == this.Header.Command ?
          BattleInfo.Size :
          0;
      }
    }

    /// <summary>
    /// Sets only the command; the header is not reset first, unlike some sibling commands.
    /// </summary>
    public void SetPublishValues()
    {
      this.Header.Command = (uint)Garvetra.Bom.Net.Battle.Command.Sync;
    }

    public override int Deserialize(byte[] buffer, int offset, int length)
    {
      int pos = 0;

      const uint HEADER_SIZE = 44;
      if ((length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Deserialize(buffer, offset + pos, length);
        if (0 < pos)
        {
          // Size here already reflects the command just decoded, so a Sync message needs no
          // payload bytes.
          if ((length - (offset + pos)) >= this.Size)
          {
            if ((uint)Garvetra.Bom.Net.Battle.Command.Sync ==
                this.Header.Command)
            {
              // Do nothing...
            }
            else if (
              (uint)Garvetra.Bom.Net.Battle.Command.SyncResult ==
              this.Header.Command)
            {
              // BattleInfo is not reset beforehand, so on a Sync message it keeps its earlier
              // contents.
              pos += this.BattleInfo.Deserialize(buffer, offset + pos, length);
            }
            else
            {
              this.Header.Reset();
            }
          }
          else
          {
            this.Header.Reset();
          }
        }
      }

      return this.Header.Command == 0 ? 0 : pos;
    }

    /// <summary>
    /// For Sync, or any command other than SyncResult, only the header is written.
    /// </summary>
    public override int Serialize(byte[] buffer, int offset)
    {
      int pos = 0;

      const uint HEADER_SIZE = 44;
      if ((buffer.Length - (offset + pos)) >= HEADER_SIZE)
      {
        pos += this.Header.Serialize(buffer, offset + pos);
        if ((buffer.Length - (offset + pos)) >= this.Size)
        {
          if ((uint)Garvetra.Bom.Net.Battle.Command.Sync ==
            this.Header.Command)
          {
            // Do nothing...
          }
          else if ((uint)Garvetra.Bom.Net.Battle.Command.SyncResult ==
            this.Header.Command)
          {
            pos += this.BattleInfo.Serialize(buffer, offset + pos);
          }
        }
      }

      return pos;
    }
  }
}
