/*
 * Carries an error message and an optional exception; the only public constructor sets both, and
 * they cannot be changed afterwards.
 */
using System;

namespace Garvetra.Absoc {

    /// <summary>
    /// 送受信エラー時のデータを持つイベント引数クラス
    /// </summary>
    public class SocketErrorEventArgs : EventArgs {

        /// <summary>
        /// 引数なしの初期化の禁止
        /// </summary>
        private SocketErrorEventArgs() {
        }

        /// <summary>
        /// データ指定での初期化
        /// </summary>
        public SocketErrorEventArgs(string error_message, Exception exception = null) {
            // exception defaults to null, so an error reported by message alone leaves Exception
            // null.
            this.ErrorMessage = error_message;
            this.Exception = exception;
        }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrorMessage {
            get;
            private set;
        }

        /// <summary>
        /// 例外
        /// </summary>
        public Exception Exception {
            get;
            private set;
        }
    }
}
