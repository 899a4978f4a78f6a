/*
 * Each test gets a fresh root folder, points PPCONVERT_ROOT at it through the native environment
 * and then builds ConvertPath objects, which resolve their path fields from that root. The tests
 * check those fields, then write files at the paths and run LoadDll.ConvertALLData or
 * ZipJob.Backup, Run and Restore over them. Multi-user tests must call MultiUserBackup before
 * ZipJob.Backup, because the backup reads the per-user lists it fills. Path fields that hold two
 * files join them with '*', CHT first and CHS second.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using PPConvert;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// ConvertPath, LoadDll and the zip job as PPConvert's windows join them, over the native
    /// stand-ins in stubs/ and a root folder laid out per test. All tests stay in this one class,
    /// which xunit runs one test at a time: the root (PPCONVERT_ROOT), ConvertPath.PathBuilder and
    /// LoadDll.m_dwServiceID are process-wide.
    /// </summary>
    public class PPConvertTests : IDisposable
    {
        /// <summary>
        /// Used only off Windows; the last argument 1 replaces a value left by an earlier test.
        /// </summary>
        [DllImport("libc", EntryPoint = "setenv")]
        static extern int SetEnv(string name, string value, int overwrite);

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance gets a folder
        /// of its own.
        /// </summary>
        readonly string m_root = Path.Combine(Path.GetTempPath(), "ppconvert-" + Guid.NewGuid().ToString("N"));
        readonly string m_users;
        readonly string m_old;

        public PPConvertTests()
        {
            m_users = Path.Combine(m_root, "Users");
            // Older-version folder, which the constructor does not create, so a test that needs
            // older files creates it first.
            m_old = Path.Combine(m_root, "EZGO_USER");
            Directory.CreateDirectory(m_users);
            // The stand-in reads the native environment, which Environment.SetEnvironmentVariable
            // does not reach on Linux.
            if (OperatingSystem.IsWindows())
                Environment.SetEnvironmentVariable("PPCONVERT_ROOT", m_root);
            else
                SetEnv("PPCONVERT_ROOT", m_root, 1);
        }

        public void Dispose()
        {
            // Recursive, so it also removes every user, restore, temp and cfg folder a test made
            // under the root.
            Directory.Delete(m_root, true);
        }

        /// <summary>
        /// The five per-user fields the backup test writes and checks; strUserPhrase_DefaultDB is
        /// left out.
        /// </summary>
        static string[] UserFields(LoadDll.ConvertPathStruct st)
        {
            return new string[] { st.strAI_rec, st.strLearn_lrn, st.strLearn_Ink, st.strUserPhrase_UserData, st.strUserPhrase_RankDB };
        }

        static string NameOf(string path)
        {
            // Splits on either separator because ConvertPath joins with '\' while Path.Combine
            // uses '/' on Linux; with no separator, -1 + 1 gives the whole string.
            return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        [Fact]
        public void ResolvesTargetSourceAndOlderVersionLists()
        {
            ConvertPath convert = new ConvertPath(ConvertPath.TypeID.EZGO, "");
            ConvertPath convertGB = new ConvertPath(ConvertPath.TypeID.EZGOGB, "");
            string user = Path.Combine(m_users, Environment.UserName);
            // Joined with '\' as ConvertPath joins it, so the expected value matches on Linux too.
            string unzip = Path.Combine(m_root, "Temp") + "\\Unzip";
            string oldGB = Path.Combine(m_root, "EZGOGB_USER");

            Assert.Equal(Path.Combine(user, "AI_CHT.rec") + "*" + Path.Combine(user, "AI_CHS.rec"), convert.g_stTarget.strAI_rec);
            Assert.Equal(unzip, convert.m_strImportDirectory);
            Assert.Equal(unzip + "\\Learn_CHT.lrn*" + unzip + "\\Learn_CHS.lrn", convert.g_stSource.strLearn_lrn);
            Assert.Equal(m_old + "\\AI_CHT.rec*" + m_old + "\\AI_CHS.rec", convert.g_st7xConvet.strAI_rec);
            Assert.Equal(oldGB + "\\AI_CHT.rec*" + oldGB + "\\AI_CHS.rec", convertGB.g_st7xConvet.strAI_rec);
            Assert.Equal(oldGB + "\\UserPhrase.dat", convertGB.g_st7xConvet.strUserPhrase_UserData);
            // Only the older-version folder differs between EZGO and EZGOGB; the target is the
            // same.
            Assert.Equal(convert.g_stTarget.strAI_rec, convertGB.g_stTarget.strAI_rec);
        }

        [Fact]
        public void OlderUserPhraseFileNamedInEngineIniIsUsedWhenItExists()
        {
            string named = Path.Combine(m_root, "MyPhrases.dat");
            File.WriteAllText(m_old + "\\ENGINE.INI", "[PhraseUNI]\nUserFile = " + named + "\n");
            // While the file named in ENGINE.INI does not exist, the default UserPhrase.dat is
            // kept.
            Assert.Equal(m_old + "\\UserPhrase.dat", new ConvertPath(ConvertPath.TypeID.EZGO, "").g_st7xConvet.strUserPhrase_UserData);

            File.WriteAllText(named, "phrases");
            // A new ConvertPath is built after the named file is written, so its lookup sees the
            // file.
            Assert.Equal(named, new ConvertPath(ConvertPath.TypeID.EZGO, "").g_st7xConvet.strUserPhrase_UserData);
        }

        [Fact]
        public void MultiUserBackupGivesOneRestorePathPerUserFolder()
        {
            Directory.CreateDirectory(Path.Combine(m_users, "alice"));
            Directory.CreateDirectory(Path.Combine(m_users, "bob"));
            ConvertPath convert = new ConvertPath(ConvertPath.TypeID.EZGO, "");

            convert.MultiUserBackup();

            // Only alice and bob exist under Users, so the count is 2. Their order is not assumed,
            // so bob's index is looked up.
            Assert.Equal(2, convert.m_nMultiTargetCount);
            int bob = Array.IndexOf(convert.m_strMultiUsereName, "bob");
            string restore = Path.Combine(m_root, "Restore") + "\\bob";
            Assert.Equal(restore + "\\CynoNorRestore.pdat", convert.m_strMultiBackPath[bob]);
            // MultiUserBackup creates each user's restore folder.
            Assert.True(Directory.Exists(restore));
            string bobDir = Path.Combine(m_users, "bob");
            Assert.Equal(bobDir + "\\AI_CHT.rec*" + bobDir + "\\AI_CHS.rec", convert.g_stMultiTarget[bob].strAI_rec);
            // DefaultDB is shared with the main target rather than set per user.
            Assert.Equal(convert.g_stTarget.strUserPhrase_DefaultDB, convert.g_stMultiTarget[bob].strUserPhrase_DefaultDB);
        }

        [Fact]
        public void Check7xExistNeedsOneOlderFile()
        {
            ConvertPath convert = new ConvertPath(ConvertPath.TypeID.EZGO, "");
            Assert.False(convert.Check7xExist());

            Directory.CreateDirectory(m_old);
            // Index 1 is the CHS learn file; that one file is enough to make the check true.
            File.WriteAllText(convert.g_st7xConvet.strLearn_lrn.Split('*')[1], "learn");
            Assert.True(convert.Check7xExist());
        }

        [Fact]
        public void ConvertingOlderDataThroughLoadDllLeavesItInTheTarget()
        {
            ConvertPath convert = new ConvertPath(ConvertPath.TypeID.EZGO, "");
            Directory.CreateDirectory(m_old);
            File.WriteAllText(convert.g_st7xConvet.strAI_rec.Split('*')[0], "old ai");

            new LoadDll().ConvertALLData(ref convert.g_st7xConvet, ref convert.g_stTarget, ZipJob.AllKinds);

            // The first (CHT) older AI file ends up, unchanged, at the first target path.
            Assert.Equal("old ai", File.ReadAllText(convert.g_stTarget.strAI_rec.Split('*')[0]));
        }

        [Fact]
        public void ConvertingOntoATargetThatCannotBeWrittenThrows()
        {
            ConvertPath convert = new ConvertPath(ConvertPath.TypeID.EZGO, "");
            Directory.CreateDirectory(m_old);
            File.WriteAllText(convert.g_st7xConvet.strAI_rec.Split('*')[0], "old ai");
            // A folder where the target file belongs.
            Directory.CreateDirectory(convert.g_stTarget.strAI_rec.Split('*')[0]);

            // Assert.Throws wants exactly ExternalException, not a subclass.
            Assert.Throws<ExternalException>(() => new LoadDll().ConvertALLData(ref convert.g_st7xConvet, ref convert.g_stTarget, ZipJob.AllKinds));
        }

        [Fact]
        public void BackupZipUnzipsEachUsersFilesUnderTheSourceNames()
        {
            Directory.CreateDirectory(Path.Combine(m_users, "alice"));
            Directory.CreateDirectory(Path.Combine(m_users, "bob"));
            ConvertPath convert = new ConvertPath(ConvertPath.TypeID.EZGO, "");
            convert.MultiUserBackup();
            // Each file's content is "user:filename", so after unzipping, the content shows which
            // user's archive a file came from and under which name.
            for (int i = 0; i < convert.m_nMultiTargetCount; i++)
                foreach (string field in UserFields(convert.g_stMultiTarget[i]))
                    foreach (string file in field.Split('*'))
                        File.WriteAllText(file, convert.m_strMultiUsereName[i] + ":" + NameOf(file));

            ZipJob.Backup(convert);

            for (int i = 0; i < convert.m_nMultiTargetCount; i++)
            {
                // Each archive is unzipped into the same import folder, over the previous user's
                // files, so the checks must run before the next unzip.
                ZipJob.Run(new ZipParamater(null, convert.m_strMultiBackPath[i], convert.m_strImportDirectory, null, false));
                foreach (string field in UserFields(convert.g_stSource))
                    foreach (string file in field.Split('*'))
                        Assert.Equal(convert.m_strMultiUsereName[i] + ":" + NameOf(file), File.ReadAllText(file));
            }
        }

        [Fact]
        public void RestoreBringsTheCurrentUsersBackupIntoTheTarget()
        {
            // With a config path, as App builds it for -cfgPath.
            ConvertPath convert = new ConvertPath(ConvertPath.TypeID.EZGO, Path.Combine(m_root, "cfg"));
            // Index 1 is the second path of the UserData field. Its folder is made here because
            // the current user's folder under Users does not exist yet.
            string target = convert.g_stTarget.strUserPhrase_UserData.Split('*')[1];
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            convert.MultiUserBackup();
            // The same file as target on Windows; on Linux ConvertPath's '\' joins name another.
            int me = Array.IndexOf(convert.m_strMultiUsereName, Environment.UserName);
            File.WriteAllText(convert.g_stMultiTarget[me].strUserPhrase_UserData.Split('*')[1], "backed up");
            ZipJob.Backup(convert);
            // Changed after the backup, so the assertion below shows the restore overwrote it.
            File.WriteAllText(target, "changed since");

            ZipJob.Restore(convert, convert.m_strRestorePath);

            Assert.Equal("backed up", File.ReadAllText(target));
            // With a config path, the import folder lies under it, and Restore removes it when
            // done.
            Assert.StartsWith(Path.Combine(m_root, "cfg"), convert.m_strImportDirectory);
            Assert.False(Directory.Exists(convert.m_strImportDirectory));
        }
    }
}
