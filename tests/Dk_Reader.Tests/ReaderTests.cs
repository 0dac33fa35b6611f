/*
 * Checks Reader's three card-number calls against card files written into the current directory
 * before each call. A missing file is expected to give -1 and a file holding only a newline to
 * give -2. Get_CardNo is expected to try the health card first and then the insurance card.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Dk_Reader.Tests
{
    // One class: every test shares the stand-ins' card files in the current directory.
    public class ReaderTests : IDisposable
    {
        const string HealthCard = "QHD_SmartMC.card";
        const string InsuranceCard = "dkSICARD.card";

        /// <summary>
        /// xUnit builds a fresh instance for each test, so deleting here clears files left by an
        /// earlier or aborted run before the test writes its own.
        /// </summary>
        public ReaderTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so this also works on a clean
            // directory.
            File.Delete(HealthCard);
            File.Delete(InsuranceCard);
        }

        static void Insert(string file, string text)
        {
            // A null text leaves the file absent, which the failure rows use for "reader not
            // connected". An empty text still writes a lone newline, which they use for "no card".
            if (text != null)
                File.WriteAllText(file, text + "\n");
        }

        [Fact]
        public void Get_JKK_CardNo_ReturnsNinthField()
        {
            // Split on spaces and bars, JKK0042 is the ninth field: 01, Zhang, M, 1980, 0101,
            // Addr, X, Y, JKK0042.
            Insert(HealthCard, "01 Zhang|M 1980 0101|Addr X Y|JKK0042|tail");
            StringBuilder cardInfo = new StringBuilder();
            StringBuilder errInfo = new StringBuilder();

            Assert.Equal(0, new Reader().Get_JKK_CardNo(ref cardInfo, ref errInfo));
            Assert.Equal("JKK0042", cardInfo.ToString());
        }

        [Theory]
        [InlineData(null, -1, "reader not connected")]
        [InlineData("", -2, "no card")]
        public void Get_JKK_CardNo_Fails(string card, int expected, string message)
        {
            Insert(HealthCard, card);
            StringBuilder cardInfo = new StringBuilder();
            StringBuilder errInfo = new StringBuilder();

            Assert.Equal(expected, new Reader().Get_JKK_CardNo(ref cardInfo, ref errInfo));
            Assert.Contains(message, errInfo.ToString());
            // On failure the output builder must stay empty rather than hold partial text.
            Assert.Equal("", cardInfo.ToString());
        }

        [Fact]
        public void Get_YB_CardNo_ReturnsTextBeforeFirstBar()
        {
            // Only the text before the first bar on the first line is expected, and the later
            // lines must not reach the number.
            Insert(InsuranceCard, "YB123456|310101|2030\n310101198001010011\nZhang San");
            StringBuilder cardNum = new StringBuilder();
            StringBuilder errInfo = new StringBuilder();

            Assert.Equal(0, new Reader().Get_YB_CardNo(ref cardNum, ref errInfo));
            Assert.Equal("YB123456", cardNum.ToString());
        }

        [Theory]
        [InlineData(null, -1, "reader not connected")]
        [InlineData("", -2, "no card")]
        public void Get_YB_CardNo_Fails(string card, int expected, string message)
        {
            Insert(InsuranceCard, card);
            StringBuilder cardNum = new StringBuilder();
            StringBuilder errInfo = new StringBuilder();

            Assert.Equal(expected, new Reader().Get_YB_CardNo(ref cardNum, ref errInfo));
            Assert.Contains(message, errInfo.ToString());
            Assert.Equal("", cardNum.ToString());
        }

        /// <summary>
        /// The rows are: the health card wins with JJK_OK; an absent health file falls back to
        /// SBK_OK; with neither file the call returns -1 and names only dkSICARD.card.
        /// </summary>
        [Theory]
        [InlineData("0 1 2 3 4 5 6 7 JKK0042", "YB123456|x", 0, "JKK0042", "JJK_OK")]
        [InlineData(null, "YB123456|x", 0, "YB123456", "SBK_OK")]
        [InlineData(null, null, -1, "", "reader not connected: no dkSICARD.card")]
        public void Get_CardNo_TriesHealthCardThenInsuranceCard(string healthCard, string insuranceCard, int expected, string expectedCardNo, string expectedInfo)
        {
            Insert(HealthCard, healthCard);
            Insert(InsuranceCard, insuranceCard);
            StringBuilder cardNo = new StringBuilder();
            StringBuilder info = new StringBuilder();

            Assert.Equal(expected, new Reader().Get_CardNo(ref cardNo, ref info));
            Assert.Equal(expectedCardNo, cardNo.ToString());
            Assert.Equal(expectedInfo, info.ToString());
        }
    }
}
