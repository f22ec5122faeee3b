/*
 * Exercises the setup app's data classes against a fresh database folder made per test instance.
 * The constructor finds the solution folder by walking up from the test binaries, pulls the CREATE
 * TABLE statements out of the setup page's source with a regular expression, and runs them. Tests
 * then insert rows the way the setup pages do, call the singleton data classes to read or write
 * them, and check the results. Writes expect a reply that never comes, so WithoutReply shortens
 * their wait to zero. SentToTool then resends the filled request over TCP, so its bytes can be
 * compared.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ECToolLibrary;
using ECToolSetup.Codes;
using Xunit;

namespace ECTool.Tests
{
    /// <summary>
    /// The setup app's database and device jobs, in a temporary DB folder holding the tables SettingSelectionPage.InitDB creates.
    /// </summary>
    [Collection("DB")]
    public class SetupTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty database
        /// in its own folder. The DB collection keeps these tests from running in parallel with
        /// each other while they share the static DBManager.m_strDBFolder.
        /// </summary>
        public SetupTests()
        {
            DBManager.m_strDBFolder = TestDb.NewFolder();
            // InitDB's own CREATE statements, read from the page (a UWP page cannot be constructed here).
            string dir = AppContext.BaseDirectory;
            // If no ECTool.sln is found, GetDirectoryName eventually returns null and the
            // Path.Combine call throws, failing the constructor.
            while (!File.Exists(Path.Combine(dir, "ECTool.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            string page = File.ReadAllText(Path.Combine(dir, "003_ECToolSetup", "src", "Pages", "SettingSelectionPage.xaml.cs"));
            // The pattern captures the text inside DoQuery("...") from CREATE TABLE up to the next
            // double quote. Asserting four matches fails loudly if the page's statements change
            // shape or number.
            MatchCollection creates = Regex.Matches(page, "DoQuery\\(\"(CREATE TABLE [^\"]*)\"\\)");
            Assert.Equal(4, creates.Count);
            foreach (Match create in creates)
            {
                // The reader is disposed at once; only the table creation matters here.
                DBManager.DoQuery(create.Groups[1].Value).QueryReader.Dispose();
            }
        }

        [Fact]
        public void IssueIDIssuesSuccessiveDeviceIDs()
        {
            ECToolSetupData data = ECToolSetupData.GetInstance();

            // On a fresh database the issued IDs count up from 1, one per call.
            Assert.Equal(new uint[] { 1, 2, 3 }, new[] { data.IssueID(), data.IssueID(), data.IssueID() });
            DBManager.QueryResult stored = DBManager.DoQuery("SELECT * FROM `t_deviceid_mng`;");
            Assert.True(stored.QueryReader.Read());
            // After three calls the table holds a single row whose DEVICE_ID is the last issued
            // value, 3, read back as a 64-bit integer.
            Assert.Equal(3L, stored.QueryReader["DEVICE_ID"]);
            Assert.False(stored.QueryReader.Read());
            stored.QueryReader.Dispose();
        }

        [Fact]
        public void JobListReadQueryTurnsANewJobRowIntoAJobParameter()
        {
            // JobParameterSettingPage.btnNew_Click's insert; every other column takes the table's default.
            int iID = 12;
            string strDescription = "M6 bolt";
            // Only the ID and description are given, so the asserts that follow check the table's
            // column defaults as JobListReadQuery maps them.
            DBManager.DoQuery($"INSERT INTO `t_job_parameter` (`JOB_ID`, `JOB_DESCRIPTION`) VALUES ('{iID}', '{strDescription}');").QueryReader.Dispose();

            ECToolJobData jobData = ECToolJobData.GetInstance();
            jobData.JobListReadQuery();

            ECToolJobParameter job = Assert.Single(jobData.m_App_ListJobParameter_All);
            Assert.Equal(12u, job.JobID);
            Assert.Equal("M6 bolt", job.JobDescription);
            Assert.Equal(0u, job.m_uStepcmn_Flags);
            Assert.Equal(0.01, job.m_uStepcmn_Integration_Agl_Trq_Threshold);
            // Step 1 is on: step enable (bit 7), soft start (bit 2) and step switching (bit 1).
            Assert.True(job.m_arrTransit[0].m_bEnabled);
            // 0x80 | 0x04 | 0x02 = 0x86.
            Assert.Equal(0x86u, job.m_arrTransit[0].m_uMotorControlFlags);
            // Wait condition 1 in the upper two bits, completion condition 0 in the lower two.
            Assert.Equal(0x4u, job.m_arrTransit[0].m_uStepCompleteConditionsFlags);
            Assert.Equal(1u, job.m_arrTransit[0].m_uTransit_Speed);
            // Steps 2-6 are off.
            Assert.False(job.m_arrTransit[5].m_bEnabled);
            // The disabled step keeps soft start and step switching, 0x04 | 0x02 = 0x06, without
            // the enable bit 0x80.
            Assert.Equal(0x06u, job.m_arrTransit[5].m_uMotorControlFlags);
        }

        [Fact]
        public void SequenceListReadQueryReadsTheSequenceAndItsJobs()
        {
            // SequenceDataSettingPage.btnNew_Click's insert, then its UPDATE for one job slot.
            DBManager.DoQuery(
                string.Format("INSERT INTO `t_sequence_data` " +
                "(`SEQUENCE_ID`, `SEQUENCE_DESCRIPTION`, `COUNT_TYPE`, `1ST_COMP_TIMEOUT`, `BATCH_COMP_TIMEOUT`) " +
                "VALUES ('{0}', '{1}', 0, 0, 0);", 7, "Line A")
                ).QueryReader.Dispose();
            // Column numbers start at 1, so slot 2 is m_listJobs[1]; slot 1 stays unassigned.
            DBManager.DoQuery(string.Format(
                "UPDATE `t_sequence_data` SET `JOB_ID{0}`={1}, `JOB_REPEAT_COUNT{0}`={2} WHERE `SEQUENCE_ID`={3}", 2, 12, 3, 7)).QueryReader.Dispose();

            ECToolSequenceData sequenceData = ECToolSequenceData.GetInstance();
            sequenceData.SequenceListReadQuery();

            ECToolSequenceParameter sequence = Assert.Single(sequenceData.m_App_ListSequenceParameter_All);
            Assert.Equal(7u, sequence.SequenceID);
            Assert.Equal("Line A", sequence.SequenceDescription);
            Assert.Equal(16, sequence.m_listJobs.Count);
            // JobCount counts only assigned slots; here one of the 16 is assigned.
            Assert.Equal(1u, sequence.JobCount);
            Assert.False(sequence.m_listJobs[0].m_bAssigned);
            Assert.True(sequence.m_listJobs[1].m_bAssigned);
            Assert.Equal(12u, sequence.m_listJobs[1].m_uJobID);
            Assert.Equal(3u, sequence.m_listJobs[1].m_uRepeatCount);
        }

        [Fact]
        public void WriteJobParametersFillsTheJobParameterRegistrationRequest()
        {
            // JobParameterSettingPage.btnNew_Click's insert, marked for writing, then its write (no reply: timeout 0).
            DBManager.DoQuery("INSERT INTO `t_job_parameter` (`JOB_ID`, `JOB_DESCRIPTION`) VALUES ('12', 'M6');").QueryReader.Dispose();
            ECToolJobData jobData = ECToolJobData.GetInstance();
            jobData.JobListReadQuery();
            jobData.m_App_ListJobParameter_All[0].isForWriting = true;
            // With the timeout at zero the write gets no answer and returns false, but it has
            // already filled the request's parameters, which SentToTool then reads out.
            Assert.False(WithoutReply(jobData.WriteJobParameters));

            // The setup sends on serial; the same filled request, sent to a tool over TCP.
            Assert.Equal(TestDb.Hex("4D4C00011D01 0059 0301 000C 02 4D36" + new string('0', 60)
                + " 0302 00 0001 00000001 00000001 0064 0064"
                + " 0303 86 04 00 0001 0A 0001 0001 00000001 0064 0A 0001 0001 00000001 00000001 0064 0064"),
                SentToTool("(ZALVEVEL EC tool メッセージ仕様) Job parameter Registration Request", 97));
        }

        [Fact]
        public void WriteSequenceParameterAppendsItsJobsToTheSequenceDataRegistrationRequest()
        {
            // SequenceDataSettingPage's insert and job-slot update; the write sends only assigned slots and no 1st-job timeout.
            DBManager.DoQuery("INSERT INTO `t_sequence_data` (`SEQUENCE_ID`, `SEQUENCE_DESCRIPTION`, `COUNT_TYPE`, `1ST_COMP_TIMEOUT`, `BATCH_COMP_TIMEOUT`) VALUES ('7', 'A', 1, 0, 20);").QueryReader.Dispose();
            DBManager.DoQuery("UPDATE `t_sequence_data` SET `JOB_ID2`=12, `JOB_REPEAT_COUNT2`=3 WHERE `SEQUENCE_ID`=7").QueryReader.Dispose();
            ECToolSequenceData sequenceData = ECToolSequenceData.GetInstance();
            sequenceData.SequenceListReadQuery();
            sequenceData.m_App_ListSequenceParameter_All[0].isForWriting = true;
            Assert.False(WithoutReply(sequenceData.WriteSequenceParameter));

            // The length is 0x34 = 52, and 52 + 8 = 60. "A" is 41 padded with 31 zero bytes. 0014
            // is the batch timeout of 20. The last group holds one slot: count 0001, job 000C,
            // repeat 0003.
            Assert.Equal(TestDb.Hex("4D4C00011901 0034 0401 0007 01 41" + new string('0', 62)
                + " 0402 01 0000 0014 0403 0001 000C 0003"),
                SentToTool("(ZALVEVEL EC tool メッセージ仕様) Sequence data Registration Request", 60));
        }

        [Fact]
        public void GetJobParametersFailsWhenAJobBeforeTheLastIsAnsweredNG()
        {
            // The setup's requests go to serial (no port here); the tool's responses arrive over TCP.
            const string strMessage = "(ZALVEVEL EC tool メッセージ仕様) ";
            ECToolJobData jobData = ECToolJobData.GetInstance();
            ECTool_Parameter jobRequest = ZALVEVELComm.GetInstance().ParameterDictionary[strMessage + "Job parameter Upload Request"][1];
            // Zeroed so the wait below can see the upload write job ID 1 into the request.
            jobRequest.m_uValue = 0;
            // Cleared when the upload starts.
            jobData.m_Device_DicJobParameter[99] = null;
            using SimulatedTool tool = new SimulatedTool(TestDb.ServerPort);
            // The upload blocks waiting for replies, so it runs on a pool thread while the tool
            // answers from here.
            Task<bool> upload = Task.Run(jobData.GetJobParameters);

            Assert.True(SpinWait.SpinUntil(() => jobData.m_Device_DicJobParameter.Count == 0, 5000));
            // The two 0002 entries announce jobs 1 and 2, so the upload goes on to request both.
            tool.Send(strMessage + "Registered Job ID Upload Response", 0, ("0001", new object[] { 0u }), ("0002", new object[] { 2u, 1u, 1u }), ("0002", new object[] { 2u, 1u, 2u }));
            tool.Send(strMessage + "Activated CW Job ID Upload Response", 0, ("0001", new object[] { 0u }));
            tool.Send(strMessage + "Activated CCW Job ID Upload Response", 0, ("0001", new object[] { 0u }));
            // Job 1 is answered NG, job 2 (if still asked for) OK.
            Assert.True(SpinWait.SpinUntil(() => jobRequest.m_uValue == 1, 5000));
            tool.Send(strMessage + "Job parameter Upload Response", 0, ("0001", new object[] { 1u }), ("0301", new object[] { 1u, 0u, "" }));
            // Job 2 is answered only if the upload asks for it and has not finished, so the test
            // passes whether the upload stops at the first NG or carries on.
            if (SpinWait.SpinUntil(() => jobRequest.m_uValue == 2 || upload.IsCompleted, 5000) && !upload.IsCompleted)
            {
                tool.Send(strMessage + "Job parameter Upload Response", 0, ("0001", new object[] { 0u }), ("0301", new object[] { 2u, 0u, "" }));
            }

            // Result waits for the upload to finish; an NG for job 1 must make the whole upload
            // false.
            Assert.False(upload.Result);
        }

        [Fact]
        public void IPConfigurationRequestCarriesTheOctetsPackedByGetIpAsUInt32()
        {
            // DeviceInfoSettingPage's IP write packs each address from its four boxes; its read unpacks them again.
            string strRequest = "(ZALVEVEL システム仕様) IP Configuration Update Request";
            var request = ZALVEVELComm.GetInstance().ParameterDictionary[strRequest];
            request[6].m_uValue = 24;
            request[7].m_uValue = CommonUtil.GetIpAsUInt32("192", "168", "1", "20");
            request[8].m_uValue = CommonUtil.GetIpAsUInt32("192", "168", "1", "1");
            // The flag is set on items 6 through 11, so all six go out from m_uValue. Items 9 to
            // 11 get no value here and appear as zeros.
            for (int i = 6; i <= 11; i++)
            {
                request[i].m_bUseRealValue = true;
            }

            // The length is 0x1A = 26 body bytes, and 26 + 8 = 34 bytes are read.
            Assert.Equal(TestDb.Hex("4D4C00000D01 001A 0503 01 00 00 18 C0A80114 C0A80101 00000000 00000000 00000000"), SentToTool(strRequest, 34));
            // Unpacking the packed value gives the four boxes' strings back in the same order.
            Assert.Equal(new[] { "192", "168", "1", "20" }, CommonUtil.GetIpAsString_Array(request[7].m_uValue));
        }

        /// <summary>
        /// Runs a write whose wait for the tool's reply times out at once (no tool on serial here).
        /// </summary>
        private static bool WithoutReply(Func<bool> write)
        {
            // The timeout is a shared static, so it is restored in finally even when the write
            // throws.
            int iTimeout = CommonUtil.g_iTimeoutCount;
            CommonUtil.g_iTimeoutCount = 0;
            try
            {
                return write();
            }
            finally
            {
                CommonUtil.g_iTimeoutCount = iTimeout;
            }
        }

        /// <summary>
        /// Reads exactly iLength bytes from the client the request was sent to, so iLength must
        /// match the full telegram, including its 8 header and length bytes.
        /// </summary>
        private static byte[] SentToTool(string strCommand, int iLength)
        {
            using TcpClient tool = TestDb.ConnectTool(out int externalNum);
            ZALVEVELComm.GetInstance().SendProtocol_TCP(externalNum, strCommand);
            return TestDb.ReadBytes(tool, iLength);
        }
    }
}
