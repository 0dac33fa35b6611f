/*
 * Reads a card number by trying two native reader libraries in turn, first the QHD_SmartMC reader
 * and then the dkSICARD reader. Each attempt opens its port or reader, reads, closes again and
 * returns 0 on success or a negative code on failure. Text is passed back through ref
 * StringBuilder parameters, which the methods replace rather than fill. Get_CardNo ties the two
 * attempts together and appends to Info a tag naming the reader that succeeded.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Dk_Reader
{
    public class Reader
    {


        #region   //加密模块QHD_SmartMC.dll
        /// <summary>
        /// StringBuilder arguments are marshaled as writable ANSI buffers, so callers size them
        /// with a capacity before the call.
        /// </summary>
        [DllImportAttribute("QHD_SmartMC.dll", EntryPoint = "QHD_OpenPort", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int QHD_OpenPort(System.Text.StringBuilder oErrMsg);

        [DllImportAttribute("QHD_SmartMC.dll", EntryPoint = "QHD_ClosePort", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int QHD_ClosePort(System.Text.StringBuilder oErrMsg);

        [DllImportAttribute("QHD_SmartMC.dll", EntryPoint = "QHD_ReadCard", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int QHD_ReadCard(System.Text.StringBuilder oInfo, System.Text.StringBuilder oErrMsg);
        #endregion

        #region   //QHD_Card.dll
        [DllImportAttribute("QHD_Card.dll", EntryPoint = "getKeyA", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int getKeyA(IntPtr iReaderPort, int iReaderHandle, int oErrMsg);

        [DllImportAttribute("QHD_Card.dll", EntryPoint = "getKeyStr_ext", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int getKeyStr_ext(System.Text.StringBuilder oErrMsg);

        [DllImportAttribute("QHD_Card.dll", EntryPoint = "getKeyStr", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int getKeyStr(IntPtr iReaderPort, int iReaderHandle, System.Text.StringBuilder oErrMsg);
        #endregion



        #region   //加密模块dkSICARD.dll(医保卡)
        /// <summary>
        /// The reader handle is written back through ref and must be passed to the later dkSICARD
        /// calls, including iDCloseReader.
        /// </summary>
        [DllImportAttribute("dkSICARD.dll", EntryPoint = "iDOpenPort", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int iDOpenPort(int iReaderPort, ref IntPtr iReaderHandle, System.Text.StringBuilder oErrMsg);

        [DllImportAttribute("dkSICARD.dll", EntryPoint = "iDCloseReader", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int iDCloseReader(IntPtr iReaderHandle, System.Text.StringBuilder oErrMsg);

        [DllImportAttribute("dkSICARD.dll", EntryPoint = "getCardNO_Ext", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int getCardNO_Ext(IntPtr iReaderHandle, System.Text.StringBuilder iCardNo, System.Text.StringBuilder iIDno, System.Text.StringBuilder iName, System.Text.StringBuilder iERRInfo);


        [DllImportAttribute("dkSICARD.dll", EntryPoint = "getCardNO", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int getCardNO(IntPtr iReaderHandle, System.Text.StringBuilder iCardNo, System.Text.StringBuilder oErrMsg);
        #endregion

        /// <summary>
        /// Returns 0 and sets CardNo to the number from the first reader that succeeds, or returns
        /// -1 when both attempts fail.
        /// </summary>
        public int Get_CardNo(ref System.Text.StringBuilder CardNo, ref System.Text.StringBuilder Info)
        {
            int jjk_tag = 0;
            int sbk_tag = 0;

            // The same pair of buffers is passed to both attempts, but each attempt replaces the
            // references rather than writing into these objects.
            System.Text.StringBuilder jkk_CardNo = new StringBuilder(8000);
            System.Text.StringBuilder jkk_errMsg = new StringBuilder(8000);

            jjk_tag = this.Get_JKK_CardNo(ref jkk_CardNo, ref jkk_errMsg);

            if (jjk_tag == 0)
            {
                // Info is appended to, so any text the caller already put there stays in front of
                // the tag.
                Info.Append("JJK_OK");
                CardNo = jkk_CardNo;
                return 0;
            }

            // This is reached only when the first attempt failed, so jkk_CardNo still refers to
            // the empty builder created above.
            sbk_tag = this.Get_YB_CardNo(ref jkk_CardNo, ref jkk_errMsg);

            if (sbk_tag == 0)
            {
                Info.Append("SBK_OK");
                CardNo = jkk_CardNo;
                return 0;
            }

            // Get_YB_CardNo sets ErrInfo on every path, so Info receives the second attempt's
            // message and the first attempt's message is dropped.
            Info = jkk_errMsg;
            return -1;
        }

        /// <summary>
        /// Returns 0 on success, -1 if the port fails to open and -2 if the read fails; the port is
        /// closed on every path.
        /// </summary>
        public int Get_JKK_CardNo(ref System.Text.StringBuilder CardInfo, ref System.Text.StringBuilder ErrInfo)
        {
            int Ret = 0;
            System.Text.StringBuilder oErrMsg = new StringBuilder(1000);
            System.Text.StringBuilder oInfo = new StringBuilder(3000);

            Ret = QHD_OpenPort(oErrMsg);
            if (Ret != 0)
            {
                ErrInfo = oErrMsg;
                QHD_ClosePort(oErrMsg);
                return -1;
            }
            Ret = QHD_ReadCard(oInfo, oErrMsg);
            if (Ret == 0)
            {
                // Spaces become field separators, so "a b|c" splits into "a", "b" and "c". Runs of
                // spaces produce empty fields that still count toward the index.
                string sInfo = oInfo.ToString().Replace(" ", "|");
                string[] ItemInfo = sInfo.Split('|');
                // Field index 8 is the ninth field. A reply with fewer fields throws
                // IndexOutOfRangeException before the port is closed.
                CardInfo = new StringBuilder(ItemInfo[8]);
                QHD_ClosePort(oErrMsg);
                return 0;
            }
            else
            {
                ErrInfo = oErrMsg;
                QHD_ClosePort(oErrMsg);
                return -2;
            }
        }
        /// <summary>
        /// Returns 0 on success, -1 if the reader fails to open and -2 if the read fails;
        /// iDCloseReader is called on every path.
        /// </summary>
        public int Get_YB_CardNo(ref System.Text.StringBuilder CardNum, ref System.Text.StringBuilder ErrInfo)
        {
            int Ret = 0;
            IntPtr iReaderHandle = IntPtr.Zero;
            System.Text.StringBuilder oErrMsg = new StringBuilder(1000);

            System.Text.StringBuilder iCardNo = new StringBuilder(3000);
            System.Text.StringBuilder iIDno = new StringBuilder(3000);
            System.Text.StringBuilder iName = new StringBuilder(3000);
            // The first argument is passed as reader port 0.
            Ret = iDOpenPort(0, ref iReaderHandle, oErrMsg);

            if (Ret == 0)
            {
                Ret = getCardNO_Ext(iReaderHandle, iCardNo, iIDno, iName, oErrMsg);

                if (Ret == 0)
                {
                    CardNum = oErrMsg;
                    // Only the text before the first '|' is kept: "X|Y" gives "X". Split always
                    // returns at least one element, so index 0 exists even without a separator.
                    string[] Card_Info = iCardNo.ToString().Split('|');
                    CardNum = new StringBuilder(Card_Info[0]);
                    Ret = iDCloseReader(iReaderHandle, oErrMsg);
                    // Even on success, ErrInfo receives whatever text iDCloseReader leaves in the
                    // message buffer.
                    ErrInfo = oErrMsg;
                    return 0;
                }
                else
                {
                    Ret = iDCloseReader(iReaderHandle, oErrMsg);

                    ErrInfo = oErrMsg;
                    return -2;
                }
            }
            else
            {
                Ret = iDCloseReader(iReaderHandle, oErrMsg);
                ErrInfo = oErrMsg;
                return -1;
            }
        }
    }
}
