using System;
using System.IO;
using System.Text.RegularExpressions;
using ECToolLibrary;
using ECToolSetup.Codes;
using Xunit;

namespace ECTool.Tests
{
    /// <summary>
    /// The setup app's database jobs, in a temporary DB folder holding the tables SettingSelectionPage.InitDB creates.
    /// </summary>
    [Collection("DB")]
    public class SetupTests
    {
        public SetupTests()
        {
            DBManager.m_strDBFolder = TestDb.NewFolder();
            // InitDB's own CREATE statements, read from the page (a UWP page cannot be constructed here).
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ECTool.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            string page = File.ReadAllText(Path.Combine(dir, "003_ECToolSetup", "src", "Pages", "SettingSelectionPage.xaml.cs"));
            MatchCollection creates = Regex.Matches(page, "DoQuery\\(\"(CREATE TABLE [^\"]*)\"\\)");
            Assert.Equal(4, creates.Count);
            foreach (Match create in creates)
            {
                DBManager.DoQuery(create.Groups[1].Value).QueryReader.Dispose();
            }
        }

        [Fact]
        public void IssueIDIssuesSuccessiveDeviceIDs()
        {
            ECToolSetupData data = ECToolSetupData.GetInstance();

            Assert.Equal(new uint[] { 1, 2, 3 }, new[] { data.IssueID(), data.IssueID(), data.IssueID() });
            DBManager.QueryResult stored = DBManager.DoQuery("SELECT * FROM `t_deviceid_mng`;");
            Assert.True(stored.QueryReader.Read());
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
            Assert.Equal(0x86u, job.m_arrTransit[0].m_uMotorControlFlags);
            // Wait condition 1 in the upper two bits, completion condition 0 in the lower two.
            Assert.Equal(0x4u, job.m_arrTransit[0].m_uStepCompleteConditionsFlags);
            Assert.Equal(1u, job.m_arrTransit[0].m_uTransit_Speed);
            // Steps 2-6 are off.
            Assert.False(job.m_arrTransit[5].m_bEnabled);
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
            DBManager.DoQuery(string.Format(
                "UPDATE `t_sequence_data` SET `JOB_ID{0}`={1}, `JOB_REPEAT_COUNT{0}`={2} WHERE `SEQUENCE_ID`={3}", 2, 12, 3, 7)).QueryReader.Dispose();

            ECToolSequenceData sequenceData = ECToolSequenceData.GetInstance();
            sequenceData.SequenceListReadQuery();

            ECToolSequenceParameter sequence = Assert.Single(sequenceData.m_App_ListSequenceParameter_All);
            Assert.Equal(7u, sequence.SequenceID);
            Assert.Equal("Line A", sequence.SequenceDescription);
            Assert.Equal(16, sequence.m_listJobs.Count);
            Assert.Equal(1u, sequence.JobCount);
            Assert.False(sequence.m_listJobs[0].m_bAssigned);
            Assert.True(sequence.m_listJobs[1].m_bAssigned);
            Assert.Equal(12u, sequence.m_listJobs[1].m_uJobID);
            Assert.Equal(3u, sequence.m_listJobs[1].m_uRepeatCount);
        }
    }
}
