/*
 * Drives QuavariaReader through its JSON SendCmd and SendCmds entry points against CardReader
 * stubs, each started on its own pseudo-terminal whose path is passed in as PortName, and checks
 * the Code, Msg and Data of each reply. Start and PortParameter build the stub and the port JSON
 * with the same default password, and SendCmd wraps a port object and a hex command into one
 * request. AppConfig's version is reached through static calls, so every test shares it. The last
 * tests call CmdStruct, the IObjectSafety method and ByteUtil directly.
 */
using System;
using Newtonsoft.Json.Linq;
using Quavaria.ReaderActiveX.Cmd;
using Quavaria.ReaderActiveX.Stubs;
using Xunit;

namespace Quavaria.ReaderActiveX.Tests
{
    /// <summary>
    /// 经由 QuavariaReader 的 JSON 接口，对发卡机替身逐项验证控件的各项功能；同一个类中的测试依次执行，不会同时使用串口及 Db.dll
    /// </summary>
    public class QuavariaReaderTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own
        /// QuavariaReader, while the AppConfig version stays shared.
        /// </summary>
        private readonly QuavariaReader Reader = new QuavariaReader();

        /// <summary>
        /// Returns the pseudo-terminal path to use as PortName; the stub's password is always
        /// 12345678.
        /// </summary>
        private static string Start(string SoftwareVersion, int EnableIC = 1, byte Status = 0xAA)
        {
            return new CardReader(SoftwareVersion, "12345678", EnableIC, Status).Start();
        }

        private static string PortParameter(string PortName, string Password = "12345678", int EnableIC = 1)
        {
            return new JObject
            {
                ["PortName"] = PortName, ["BuauRate"] = 9600, ["Parity"] = "None", ["DataBits"] = 8, ["StopBits"] = 1,
                ["Password"] = Password, ["EnableIC"] = EnableIC
            }.ToString();
        }

        /// <summary>
        /// PortParameter goes in as a raw JSON object and HexCmd as a string.
        /// </summary>
        private JObject SendCmd(string PortParameter, string HexCmd)
        {
            return JObject.Parse(this.Reader.SendCmd("{\"PortParameter\":" + PortParameter + ",\"HexCmd\":\"" + HexCmd + "\"}"));
        }

        [Fact]
        public void SendCmd_UnlocksALockedV4ReaderAndReturnsItsAnswer()
        {
            // The command holds 0x0A, 0x0D and 0xEC, bytes equal to a line feed, a carriage return
            // and the frame tail, and the answer must echo them unchanged after the status byte
            // AA.
            JObject Report = this.SendCmd(PortParameter(Start("V4.00")), "20000a0d11ec");

            Assert.Equal("200", (string)Report["Code"]);
            Assert.Equal("20AA0A0D11EC", (string)Report["Data"]["Response"]);
            // Nothing here sets the version beforehand, so it starts from whatever an earlier test
            // left.
            Assert.Equal(4f, AppConfig.GetVersion());
        }

        [Fact]
        public void SendCmd_RetriesWithTheOtherGenerationAndRemembersV3()
        {
            // Starting from 4 makes the control frame for V4 first; the V3 stub leaves such frames
            // unanswered, since it waits for 57 bytes and its checksum is XORed with 0xAC instead
            // of 0xDB.
            AppConfig.SetVersion(4);

            string Port = PortParameter(Start("V3.14"));
            // 104 zeros are 52 content bytes, so with head, command, status, checksum and tail the
            // frame is 57 bytes, the only length the V3 stub answers.
            JObject Report = this.SendCmd(Port, "3000" + new string('0', 104));
            // A 5-byte frame never reaches 57 bytes, so the silence yields 300, the same code a
            // missing port gives.
            JObject Unanswered = this.SendCmd(Port, "3000");//V3 发卡机只收 57 字节的帧，不应答短帧

            Assert.Equal("200", (string)Report["Code"]);
            Assert.Equal(3.14f, (float)Report["Data"]["Version"]);
            Assert.Equal(3.14f, AppConfig.GetVersion());
            Assert.Equal("300", (string)Unanswered["Code"]);
        }

        [Fact]
        public void SendCmds_StopsAtTheFirstCommandThatFailsItsCheck()
        {
            // The third command holds non-hex characters and the fourth is never sent.
            JObject Report = JObject.Parse(this.Reader.SendCmds("{\"PortParameter\":" + PortParameter(Start("V4.00"))
                + ",\"HexCmds\":[{\"HexCmd\":\"2000\"},{\"HexCmd\":\"210001\"},{\"HexCmd\":\"22zz\"},{\"HexCmd\":\"2300\"}]}"));

            Assert.Equal("100", (string)Report["Code"]);
            Assert.Equal("非法字符", (string)Report["Msg"]);
            // The first two commands were sent before the bad one was reached, so the check runs
            // per command, not up front.
            Assert.Equal("21AA01", (string)Report["Data"][1]["HexCmdDto"]["Data"]["Response"]);
            Assert.Equal("200", (string)Report["Data"][0]["HexCmdDto"]["Code"]);
            // The failing command gets no HexCmdDto either; its error appears only in the
            // top-level Code and Msg.
            Assert.Equal(JTokenType.Null, Report["Data"][2]["HexCmdDto"].Type);
            Assert.Equal(JTokenType.Null, Report["Data"][3]["HexCmdDto"].Type);
        }

        [Fact]
        public void SendCmds_StopsAtTheFirstCommandTheReaderRefuses()
        {
            // With status 0x55 the V4 stub still answers a matching unlock with AA, so the first
            // command gets through to be refused with 550.
            JObject Report = JObject.Parse(this.Reader.SendCmds("{\"PortParameter\":" + PortParameter(Start("V4.00", 1, 0x55))
                + ",\"HexCmds\":[{\"HexCmd\":\"2000\"},{\"HexCmd\":\"2100\"}]}"));

            Assert.Equal("550", (string)Report["Code"]);
            Assert.Equal("550", (string)Report["Data"][0]["HexCmdDto"]["Code"]);
            Assert.Equal(JTokenType.Null, Report["Data"][1]["HexCmdDto"].Type);
        }

        [Fact]
        public void SendCmd_WithoutAReaderReturns300()
        {
            JObject Searched = this.SendCmd(PortParameter(""), "2000");
            JObject Missing = this.SendCmd(PortParameter("/dev/no-such-port"), "2000");

            Assert.Equal("300", (string)Searched["Code"]);
            Assert.Equal("未找到发卡机", (string)Searched["Msg"]);
            Assert.Equal("300", (string)Missing["Code"]);
        }

        [Fact]
        public void SendCmd_RejectsBadParameters()
        {
            string Port = PortParameter(Start("V4.00"));

            Assert.Equal("100", (string)JObject.Parse(this.Reader.SendCmd("{\"HexCmd\":\"2000\"}"))["Code"]);
            Assert.Equal("非法字符", (string)this.SendCmd(Port, "20zz")["Msg"]);
            Assert.Equal("HexCmd长度错误", (string)this.SendCmd(Port, "200")["Msg"]);
        }

        [Fact]
        public void Unlock_NeedsThePasswordAndTheICCheckByte()
        {
            // The stub has IC checking off, so it expects byte 7 of the unlock content inverted.
            // With a random number of 01 02 03 04 it expects 13 36 55 7C 0A 0C 06 FF. Failed
            // unlocks leave it locked, so each of the three calls has to unlock it afresh.
            string PortName = Start("V4.00", 0);

            JObject WrongPassword = this.SendCmd(PortParameter(PortName, "12345679", 0), "2000");
            JObject WrongIC = this.SendCmd(PortParameter(PortName, "12345678", 1), "2000");
            JObject Right = this.SendCmd(PortParameter(PortName, "12345678", 0), "2000");

            Assert.Equal("403", (string)WrongPassword["Code"]);
            Assert.Equal("发卡机解锁失败", (string)WrongPassword["Msg"]);
            Assert.Equal("403", (string)WrongIC["Code"]);
            Assert.Equal("200", (string)Right["Code"]);
        }

        [Theory]
        [InlineData(0x55, "550")]
        [InlineData(0x51, "551")]
        [InlineData(0x52, "552")]
        [InlineData(0x33, "999")]
        public void SendCmd_MapsTheReaderStatus(byte Status, string Code)
        {
            // A V3 stub is never locked and answers every command with the given status, so no
            // unlock step is involved; 0x33 is not among the mapped statuses and gives 999.
            Assert.Equal(Code, (string)this.SendCmd(PortParameter(Start("V3.14", 1, Status)), "2000" + new string('0', 104))["Code"]);
        }

        [Fact]
        public void CmdStruct_UsesTheChecksumOfEachGeneration()
        {
            // The byte sum 0xEB+0x08+0x00+0x01+0xEC is 0x1E0, which truncates to 0xE0 before the
            // per-generation XOR.
            CmdStruct Struct = new CmdStruct { Head = 0xEB, CmdCode = 0x08, Status = 0x00, CmdContent = new byte[] { 0x01 }, Tail = 0xEC };

            byte[] V3 = Struct.GetBytes(3.14f);
            byte[] V4 = Struct.GetBytes(4f);

            Assert.Equal(new byte[] { 0xEB, 0x08, 0x00, 0x01, 0xE0 ^ 0xAC, 0xEC }, V3);
            Assert.Equal(0xE0 ^ 0xDB, V4[4]);
            Assert.Equal(new byte[] { 0x01 }, CmdStruct.GetCmdStruct(V4, 4f).CmdContent);
            // A V3 frame read as V4 fails because E0^AC differs from E0^DB.
            Assert.Null(CmdStruct.GetCmdStruct(V3, 4f));
        }

        [Fact]
        public void GetInterfaceSafetyOptions_SaysSafeForUntrustedCallersAndData()
        {
            Guid Id = typeof(IQuavariaReader).GUID;

            this.Reader.GetInterfaceSafetyOptions(ref Id, out int SupportedOptions, out int EnabledOptions);

            // 3 combines the IObjectSafety option bits 1 and 2 that the test name refers to.
            Assert.Equal(3, SupportedOptions);
            Assert.Equal(3, EnabledOptions);
        }

        [Fact]
        public void ByteUtil_ConvertsPadsAndSlices()
        {
            // The expected bytes fit with x and g being dropped, which leaves 012, and a leading
            // zero being added for the odd digit count.
            Assert.Equal(new byte[] { 0x00, 0x12 }, "0x1g2".HexStringToBytes());
            Assert.Equal("0A1B", new byte[] { 0x0A, 0x1B }.BytesToHexString());
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x02 }, new byte[] { 0x01, 0x02 }.PadLeft(4, 0x00));
            Assert.Equal(new byte[] { 0x01, 0x02, 0xFF }, new byte[] { 0x01, 0x02 }.PadRight(3, 0xFF));
            // With two arguments, GetPartBytes takes a start index and a length; with one, it runs
            // to the end.
            Assert.Equal(new byte[] { 0x02, 0x03 }, new byte[] { 0x01, 0x02, 0x03, 0x04 }.GetPartBytes(1, 2));
            Assert.Equal(new byte[] { 0x03, 0x04 }, new byte[] { 0x01, 0x02, 0x03, 0x04 }.GetPartBytes(2));
            Assert.Equal(new DateTime(2024, 11, 5, 13, 45, 50), ByteUtil.BytesToDateTime(new byte[] { 0x98, 0xED, 0xC5, 0x4D }, 0, 4));
            // When the array holds fewer bytes than asked for, the result is DateTime.MinValue and
            // nothing is thrown.
            Assert.Equal(DateTime.MinValue, ByteUtil.BytesToDateTime(new byte[] { 0x98, 0xED }, 0, 4));
        }
    }
}
