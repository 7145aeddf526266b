/*
 * Tests the shared utility library: the settings store in CommonUtilsClass, the DES classes of the
 * Commander and the Studio working as a pair, RSA keys kept in that store, XSecurityManagerClass,
 * PCGuid and fixed command numbers. The security tests write to the same store the Studio reads,
 * under the Security and XPlayStudio keys.
 */
using System;
using System.Threading;
using Com.Beltetro.RD.Core.CommonUtils;
using Com.Beltetro.RD.Core.CommonUtils.Security;
using Com.Beltetro.RD.Core.Communcations;
using Com.Beltetro.RD.XPlayCommander;
using Xunit;

namespace XPlay.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void CommonUtilsClass_SavesReadsAndDeletesInKeyAndNodeForm()
        {
            CommonUtilsClass CU = new CommonUtilsClass();
            // Names under REG_KEY use the short form. The second half of the test uses a full node
            // path, built from REG_PATH, plus a value name.
            CU.REG_KEY = "UtilsTest";
            CU.SaveReg("Name", "Value");
            Assert.True(CU.RegExists("Name"));
            Assert.Equal("Value", CU.ReadReg("Name"));
            // A missing name returns the given default, while the form without a default returns
            // null.
            Assert.Equal(3, CU.ReadReg("Missing", 3));
            CU.DeleteReg("Name");
            Assert.False(CU.RegExists("Name"));
            Assert.Null(CU.ReadReg("Name"));

            string Node = CommonUtilsClass.REG_PATH + "UtilsNode";
            CU.SaveReg(Node, "N", 5);
            Assert.True(CU.RegExists(Node, "N"));
            Assert.Equal(5, CU.ReadReg(Node, "N"));
            CU.DeleteReg(Node, "N");
            Assert.False(CU.RegExists(Node, "N"));
            Assert.Equal(7, CU.ReadReg(Node, "N", 7));
        }

        [Fact]
        public void DES_WhatTheCommanderEncryptsTheStudioDecryptsAndBack()
        {
            Guid Id = Guid.NewGuid();
            // The IV is the GUID's 16 bytes reversed. Each instance gets its own clone, so the two
            // instances do not share an array.
            byte[] IV = Id.ToByteArray();
            Array.Reverse(IV);
            // These are two classes with the same name from different namespaces. The test
            // requires that, with the same key and IV, each decrypts what the other encrypts, for
            // ASCII and Unicode text alike.
            var Commander = new Com.Beltetro.RD.Common.CryptoUtil.DESBaseSecurityClass(Id.ToByteArray(), (byte[])IV.Clone());
            var Studio = new DESBaseSecurityClass(Id.ToByteArray(), (byte[])IV.Clone());

            Assert.Equal("DEVICE-1", Studio.DecryptToString(Commander.Encrypt(System.Text.Encoding.ASCII.GetBytes("DEVICE-1"))));
            byte[] Key = Studio.Encrypt(System.Text.Encoding.Unicode.GetBytes("the-secure-key"));
            Assert.Equal("the-secure-key", Commander.DecryptToString(Key));
            // An instance with its own random key does not throw on data it cannot read; Decrypt
            // returns an empty array.
            Assert.Empty(new DESBaseSecurityClass().Decrypt(Key));
        }

        [Fact]
        public void DES_KeyIVIsReadAndSetAndRandomBytesAreRandom()
        {
            var A = new Com.Beltetro.RD.Common.CryptoUtil.DESBaseSecurityClass();
            var B = new DESBaseSecurityClass();
            // KeyIV exposes the key material as 16 bytes. Copying it to B is enough for B to read
            // A's output.
            Assert.Equal(16, A.KeyIV.Length);
            B.KeyIV = A.KeyIV;
            Assert.Equal(A.KeyIV, B.KeyIV);
            Assert.Equal("same pair", B.DecryptToString(A.Encrypt(System.Text.Encoding.ASCII.GetBytes("same pair"))));

            byte[] R1 = DESBaseSecurityClass.GetRandomBytes(32);
            byte[] R2 = Com.Beltetro.RD.Common.CryptoUtil.DESBaseSecurityClass.GetRandomBytes(32);
            Assert.Equal(32, R1.Length);
            Assert.NotEqual(R1, R2);
            // Two 32-byte draws must differ, and neither may be all zero.
            Assert.NotEqual(new byte[32], R1);
        }

        [Fact]
        public void RSA_KeyKeptInRegistryIsSharedAndRenewedWhenOld()
        {
            CommonUtilsClass CU = new CommonUtilsClass();
            CU.REG_KEY = "Security";
            // Deleting the stored key and its date makes the first constructor create and store a
            // new pair. The second constructor then reads that pair, so both instances share one
            // key.
            CU.DeleteReg("RSAKey");
            CU.DeleteReg("RSACreationDate");

            var First = new RSABaseSecurityClass(true);
            var Second = new RSABaseSecurityClass(true);
            Assert.Equal("shared", Second.DecryptToString(First.EncryptToString("shared")));
            // The stored value must not contain the plain RSAKeyValue XML.
            Assert.DoesNotContain("RSAKeyValue", CU.ReadReg("RSAKey").ToString());
            // A 200-character string is too long for one RSA block, so encryption throws
            // CryptographicException.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => First.EncryptToString(new string('x', 200)));

            // With a recent creation date, the limit of 5 keeps the stored key. Moving the date 10
            // minutes back makes the key too old, so a new key is made and stored, and the next
            // default instance reads it.
            var Fresh = new RSABaseSecurityClass(true, 5);
            Assert.Equal(First.PublicKey, Fresh.PublicKey);
            CU.SaveReg("RSACreationDate", DateTime.Now.AddMinutes(-10));
            var Renewed = new RSABaseSecurityClass(true, 5);
            Assert.NotEqual(First.PublicKey, Renewed.PublicKey);
            Assert.Equal(Renewed.PublicKey, new RSABaseSecurityClass(true).PublicKey);
        }

        [Fact]
        public void XSecurityManager_WithGivenKeyAndWithKeyFromRegistry()
        {
            // With false, the key is set directly through KeyIVSTR. With true, it is read from
            // DESKey under XPlayStudio, so the same 24-character string decrypts the earlier text.
            var SM = new XSecurityManagerClass(false);
            SM.KeyIVSTR = "abcdefghijklmnopqrstuvwx";
            string Secret = SM.EncryptToString("message");
            Assert.NotEqual("message", Secret);
            Assert.Equal("message", SM.DecryptToString(Secret));

            CommonUtilsClass CU = new CommonUtilsClass();
            CU.REG_KEY = "XPlayStudio";
            CU.SaveReg("DESKey", "abcdefghijklmnopqrstuvwx");
            Assert.Equal("message", new XSecurityManagerClass(true).DecryptToString(Secret));
        }

        [Fact]
        public void PCGuid_GivesNewGuids()
        {
            Guid A = PCGuid.NewGuid();
            Assert.NotEqual(Guid.Empty, A);
            Assert.NotEqual(A, PCGuid.NewGuid());
        }

        [Fact]
        public void CommandNumbers_KeepTheirPositionsAndAliases()
        {
            // Fixes enum values and the aliases that share a value; a change in member order shows
            // up here.
            Assert.Equal(28, (int)XPlayCommands.CommandID.None);
            Assert.Equal(55, (int)XPlayCommands.CommandID.NewConnectionStarted);
            Assert.Equal(XPlayCommands.CommandID.GetProfileList, XPlayCommands.CommandID.GetCDsResponse);
            Assert.Equal(XPlayCommands.CommandID.GetAudioSource, XPlayCommands.CommandID.GetActiveStreams);
            Assert.Equal(56, (int)XPlayCommands.CommandID.IsConnected);
            Assert.Equal(47, (int)XPlayCommands.CommandID1.SendErrorString);
        }
    }
}
