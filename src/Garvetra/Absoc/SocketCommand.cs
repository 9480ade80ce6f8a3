using System;

namespace Garvetra.Absoc
{
    /// <summary>
    /// The body follows a HEADER_SIZE-byte header; WriteBufferEx lets Serialize write both, then
    /// stores a SHA-1 of the body in the header.
    /// </summary>
    public abstract class SocketCommand : IAbsocSerializable
    {
        public SocketCommand()
        {
            this.Header = new SocketCommandHeader();
        }

        /// <summary>
        /// このコマンドのヘッダ情報
        /// </summary>
        public SocketCommandHeader Header { get; private set; }

        /// <summary>
        /// このコマンドのデータ長
        /// data_size_ のフィールドは Serialize() 内で Size を返すように実装してください
        /// </summary>
        public abstract UInt32 Size { get; }

		/// <summary>
		/// シリアライズされた情報を受け取り、プロパティにセットする。
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="length"></param>
		/// <returns></returns>
        public abstract int Deserialize(byte[] buffer, int offset, int length);

        /// <summary>
        /// WriteBufferExを実行してくだされば、ヘッダを含めたシリアライズになります。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public abstract int Serialize(byte[] buffer, int offset);

        /// <summary>
        /// 送信するバッファを作成する
        /// ヘッダとコマンドの情報をシリアライズする
        /// </summary>
        public int WriteBufferEx(byte[] buffer, int offset )
        {
            //Serialize では、Sizeプロパティの値からバッファの生成を行いますので、
            //ここでサーバと合流するコマンドのサイズを計算し代入します。 
            this.Header.DataSize = this.Size;
            int serializeResult = this.Serialize(buffer, offset);

            System.Security.Cryptography.SHA1CryptoServiceProvider hash = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            // Hashes exactly DataSize bytes right after the 44-byte header, so Serialize must
            // write the header at offset and the body directly after it.
            byte[] computed = hash.ComputeHash(buffer, offset + SocketCommandHeader.Size, (int)this.Header.DataSize);

            // 24 = 4+4+8+4+4 is where the checksum sits inside the header, and 20 is the SHA-1
            // length. This overwrites whatever checksum Serialize wrote.
            System.Buffer.BlockCopy(computed, 0, buffer, offset + 24, 20);
            return serializeResult;
        }
    }
}
