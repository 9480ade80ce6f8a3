using System;

namespace Garvetra.Absoc {

    /// <summary>
    /// 受信データを持つイベント引数クラス
    /// </summary>
    public class SocketReceiveEventArgs<T> : EventArgs where T : SocketCommand {

        /// <summary>
        /// 引数なしの初期化の禁止
        /// </summary>
        private SocketReceiveEventArgs() {
        }

        /// <summary>
        /// データ指定での初期化
        /// </summary>
        public SocketReceiveEventArgs(T command, int size) {
            // Command and size are set only here, so every handler of the event sees the same
            // values.
            this.Command = command;
            // Size is stored as given and is not checked against the command.
            this.Size = size;
        }

        /// <summary>
        /// 受信したコマンド
        /// </summary>
        public T Command {
            get;
            private set;
        }

        /// <summary>
        /// 受信したコマンドのサイズ
        /// </summary>
        public int Size {
            get;
            private set;
        }
    }
}
