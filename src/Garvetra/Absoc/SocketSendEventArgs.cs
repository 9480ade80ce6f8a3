using System;

namespace Garvetra.Absoc {

    /// <summary>
    /// 送信データを持つイベント引数クラス
    /// </summary>
    public class SocketSendEventArgs : EventArgs {

        /// <summary>
        /// 引数なしの初期化の禁止
        /// </summary>
        private SocketSendEventArgs() {
        }

        /// <summary>
        /// データ指定での初期化
        /// </summary>
        public SocketSendEventArgs(SocketCommand command, int size) {
            // Command and size are set only here, so every handler of the event sees the same
            // values.
            this.Command = command;
            // Size is stored as given and is not checked against the command.
            this.Size = size;
        }

        /// <summary>
        /// 送信したコマンド
        /// </summary>
        public SocketCommand Command {
            get;
            private set;
        }

        /// <summary>
        /// 送信したコマンドのサイズ
        /// </summary>
        public int Size {
            get;
            private set;
        }
    }
}
