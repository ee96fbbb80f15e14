/*
 * Hands out random 16-bit message ids in the range 1 to 32759 from one shared, static Random
 * instance.
 */
using System;

namespace RelaySocketClient
{
    //--------------------------------------------------------------
    //      RelayServerとのMessage送受信に使う ID 番号
    //
    //    ID番号は各メッセージに1つずつ割り当てられる。
    //    ID番号は乱数で割り当てられる。
    //--------------------------------------------------------------
    class CMessageSerial
    {
        const int MAX = 32759;
        static System.Random RANDOM = new Random(DateTime.Now.Millisecond);

        // Serialを取得(1～32759の間の乱数)
        public static UInt16 GetNumber()
        {
            // Next(32759) yields 0 to 32758, so adding one gives 1 to 32759.
            return (UInt16)(RANDOM.Next(MAX)+1);
        }

    }
}
