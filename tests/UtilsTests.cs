/*
 * Exercises the DORLAFEN Utils helpers and the Shift type through xUnit facts, each pinning exact
 * outputs. The hash checks need an open connection from TestDb, and the screen check needs a
 * display. The facts are independent and share no state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using DORLAFEN;
using Xunit;
using Record = DORLAFEN.Record;
using U = DORLAFEN.Utils;

public class UtilsTests
{
    [Fact]
    public void ServerHashes()
    {
        var c = TestDb.Db.Open;
        // DBSha256 computes the digest through the open connection, so this fact needs a live
        // database.
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", U.DBSha256("abc", c));
        // Null input still yields a digest rather than failing.
        Assert.Equal("e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855", U.DBSha256(null, c));
        // SSNCode is expected to hash the input wrapped in a fixed prefix and suffix.
        Assert.Equal(U.DBSha256("1SSN_SALT_PLACEHOLDER1", c), U.SSNCode("1", c));
    }

    [Fact]
    public void PacksTypedValuesAndRecords()
    {
        Assert.Equal(14, U.PackTypedObject(5).Length);
        Assert.Equal("abc", U.UnpackTypeObject(U.PackTypedObject("abc")));
        Assert.Equal("ёж", U.UnpackTypeObject(U.PackTypedObject("ёж")));
        var at = new DateTime(2026, 12, 18, 9, 5, 0);
        var vals = new object[] { 5, 6u, 7L, 8UL, 1.5f, 2.5, true, "abc", "", null, new byte[] { 1, 2 }, at };
        // The first eleven values come back equal after the round trip, but the DateTime comes
        // back wrapped in DTime, so index 11 is compared through Value.
        var back = U.UnpackTypeObjectList(U.PackTypeObjectList(vals));
        Assert.Equal(vals.Take(11), back.Take(11));
        Assert.Equal(at, ((DTime)back[11]).Value);
        // Decimal has no packed form and throws a plain Exception.
        Assert.Throws<Exception>(() => U.PackTypedObject(1m));

        var rec = new Record { { "a", 1 }, { "b", "x" }, { "c", null } };
        // The key list "a,c" keeps only the listed keys, including the null-valued one.
        Assert.Equal(new Record { { "a", 1 }, { "c", null } }, U.UnpackRecord<Record>(U.PackRecord(rec, "a,c")));
        Record r2;
        Assert.True(U.UnpackRecord(out r2, U.PackRecord(rec)));
        Assert.Equal(rec, r2);
        var d = new Dictionary<string, object>();
        Assert.True(U.UnpackRecord(d, U.PackRecord(rec)));
        Assert.Equal(rec, d);
        // Three items cannot form key/value pairs, so both unpack overloads reject this input.
        var odd = U.PackTypeObjectList(new object[] { "a", 1, "b" });
        Assert.False(U.UnpackRecord(d, odd));
        Assert.Null(U.UnpackRecord<Record>(odd));
    }

    [Fact]
    public void CompressesEncryptsHashesEncodes()
    {
        var data = Encoding.ASCII.GetBytes(new string('a', 1000));
        var z = U.GZipCompress(data);
        // A thousand repeated bytes must compress to under a hundred.
        Assert.True(z.Length < 100);
        Assert.Equal(data, U.GZipDecompress(z));
        string iv = "0123456789abcdef", key = "0123456789abcdef0123456789abcdef";
        var enc = U.Encrypt(data, iv, key);
        Assert.NotEqual(data, enc);
        Assert.Equal(data, U.Decrypt(enc, iv, key));
        Assert.Equal("unqTe93Cu+fGVDVoSs8bG4UBXgOMY4mlpDW/QfQCFu6=", U.PasswordEncode("abc"));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", BitConverter.ToString(U.ToMD5("abc")).Replace("-", "").ToLower());
        // Empty input gives null rather than a digest.
        Assert.Null(U.ToMD5(""));
        // The encoding works on UTF-8 bytes, so é takes two bytes.
        Assert.Equal("aMOpbGxv", U.ToBase64("héllo"));
        Assert.Equal("héllo", U.FromBase64("aMOpbGxv"));
        // Null and empty inputs both give empty strings.
        Assert.Equal("", U.ToBase64(null) + U.FromBase64(""));
        Assert.Equal(16, U.Sha256Encode("abc").Length);
        Assert.Equal(U.Sha256Encode("abc"), U.Sha256Encode("abc"));
        Assert.NotEqual(U.Sha256Encode("abc"), U.Sha256Encode("abd"));
    }

    [Fact]
    public void NumbersPaddingColoursScreen()
    {
        Assert.Equal(new[] { 3.5, 1.25, 0 }, new[] { U.ToDouble("3,5"), U.ToDouble("1.25"), U.ToDouble("") });
        Assert.Equal(2.5f, U.ToSingle("2,5"));
        Assert.Equal("3.5", U.FromDouble(3.5));
        // Padding never truncates: "abcde" stays whole at width 3, and null pads to all fill
        // characters.
        Assert.Equal("**ab|abcde|007|00", string.Join("|", U.CharSpaceLeft("ab", 4, '*'), U.CharSpaceLeft("abcde", 3, '*'), U.NumberZeroLeft(7, 3), U.CharSpaceLeft(null, 2, '0')));
        Assert.Equal(Color.Red.ToArgb(), U.ColorFromString("#FF0000").ToArgb());
        Assert.Equal(Color.Red, U.ColorFromString("Red"));
        // An unknown name gives ARGB 0 rather than throwing.
        Assert.Equal(0, U.ColorFromString("NoSuchColour").ToArgb());
        Assert.True(U.Screen.Width > 0 && U.Screen.Height > 0);
    }

    [Fact]
    public void ShiftsWork()
    {
        var s = new Shift(StepType.Type.Minute15, new TimeSpan(9, 0, 0), 4);
        Assert.Equal(new TimeSpan(10, 0, 0), s.EndTime);
        Assert.Equal(TimeSpan.FromHours(1), s.FullTime);
        Assert.Equal("9:00 AM - 10:00 AM, 4U by 15 Minute|9:00 AM - 10:00 AM|4U by 15 Minute|4U", string.Join("|", s.Info, s.IntervalInfo, s.LengthInfo, s.UnitsInfo));
        Assert.Equal(new TimeSpan(9, 0, 0), s.DBStart.Value.TimeOfDay);
        Assert.Equal(new[] { 4u, 4u }, new[] { s.DBStep, s.DBLength });
        Assert.Equal("Hour", s.AvailableStep.Name);
        Assert.Equal(TimeSpan.FromMinutes(30), StepType.Steps[StepType.Type.Minute30].Time);

        var c = s.Copy;
        c.EndTime = new TimeSpan(10, 40, 0);
        // From 9:00 to 10:40 is 100 minutes, and 100/15 rounds down to 6 units, while the original
        // keeps 4, so Copy is independent.
        Assert.Equal(new[] { 6u, 4u }, new[] { c.Length, s.Length });
        c.Start = new TimeSpan(9, 30, 0);
        // A start on the half hour yields 30 Minute, and five past matches no step.
        Assert.Equal("30 Minute", c.AvailableStep.Name);
        c.Start = new TimeSpan(9, 5, 0);
        Assert.Null(c.AvailableStep);
        c.EndTime = new TimeSpan(8, 0, 0);
        // An end before the start clamps Length to 0.
        Assert.Equal(0u, c.Length);

        // Ending at 10:00 and starting at 10:00 is not a conflict, but a null shift is.
        Assert.False(Shift.Conflicted(s, new Shift(StepType.Type.Hour, new TimeSpan(10, 0, 0), 1)));
        Assert.True(Shift.Conflicted(s, new Shift(StepType.Type.Minute30, new TimeSpan(9, 30, 0), 1)));
        Assert.True(Shift.Conflicted(s, null));
    }
}
