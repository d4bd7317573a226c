/*
 * Unit-tests two pieces used when dictations are queued. AccountSettingValidator decides whether a
 * speech settings object allows the requested job. DictationInformation reads and writes a
 * dictation's XML property file. The XML tests build files in the temp folder with Write and
 * Property, in the NewDataSet/DictationProperties shape the class parses. They then check the
 * values read, the typed exceptions and how Save rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Enterprise.ServiceCommon.Data;
using SpeechService.Common.Service.Common;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.Exceptions.DictationExceptions;
using SpeechService.Common.Service.LiveAccountManagement;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SpeechService.Tests.Dictations
{
    public class DictationRulesTests
    {
        [Fact]
        public void TheValidatorNamesTheFirstSettingThatRefusesAndTheLevelItBelongsTo()
        {
            // IsValid takes the settings, a flag, the requested state, the speaker count and the
            // language. With the same empty settings, the flag alone turns a refusal from the
            // group form into the service form, as the cases using none show.
            var validator = new AccountSettingValidator();
            var all = new SpeechServiceSettings { IsSpeechServiceEnabled = true, IsTSEnabled = true, IsMultiSpeakerTSEnabled = true, IsSREnabled = true, AllowedSRLanguageCodes = new List<string> { "eng-USA" } };
            var none = new SpeechServiceSettings { IsSpeechServiceEnabled = true, AllowedSRLanguageCodes = new List<string>() };
            var singleSpeaker = new SpeechServiceSettings { IsSpeechServiceEnabled = true, IsTSEnabled = true, AllowedSRLanguageCodes = new List<string>() };

            // Every option is enabled and the language is in the allowed list, so an SR request
            // passes.
            Assert.Equal(AccountSettingValidity.Valid, validator.IsValid(all, true, enDictationState.QUEUED_FOR_SR, NumberOfSpeakers.Unknown_One, "eng-USA"));
            // A transcription request ignores the language, so null is fine, and four or more
            // speakers pass because multi-speaker is on.
            Assert.Equal(AccountSettingValidity.Valid, validator.IsValid(all, false, enDictationState.QUEUED_FOR_TRANSCRIPTION, NumberOfSpeakers.FourOrMore, null));
            // With the flag false and the code in upper case, SR is refused at the service level
            // even though every switch is on.
            Assert.Equal(AccountSettingValidity.SRNotEnabledForService, validator.IsValid(all, false, enDictationState.QUEUED_FOR_SR, NumberOfSpeakers.Unknown_One, "ENG-USA"));
            // A default settings object has the service itself switched off, and that is reported
            // before any job type is checked.
            Assert.Equal(AccountSettingValidity.ServiceNotEnabledForGroup, validator.IsValid(new SpeechServiceSettings(), false, enDictationState.QUEUED_FOR_SR, NumberOfSpeakers.Unknown_One, "eng-USA"));
            Assert.Equal(AccountSettingValidity.TSNotEnabledForGroup, validator.IsValid(none, true, enDictationState.QUEUED_FOR_TRANSCRIPTION, NumberOfSpeakers.Unknown_One, null));
            Assert.Equal(AccountSettingValidity.TSNotEnabledForService, validator.IsValid(none, false, enDictationState.QUEUED_FOR_TRANSCRIPTION, NumberOfSpeakers.Unknown_One, null));
            Assert.Equal(AccountSettingValidity.SRNotEnabledForGroup, validator.IsValid(none, true, enDictationState.QUEUED_FOR_SR, NumberOfSpeakers.Unknown_One, "eng-USA"));
            // A single-speaker transcription passes with multi-speaker off. Two speakers are
            // refused at the service level.
            Assert.Equal(AccountSettingValidity.Valid, validator.IsValid(singleSpeaker, false, enDictationState.QUEUED_FOR_TRANSCRIPTION, NumberOfSpeakers.Unknown_One, null));
            Assert.Equal(AccountSettingValidity.TSMultiSpeakerNotEnabledForService, validator.IsValid(singleSpeaker, false, enDictationState.QUEUED_FOR_TRANSCRIPTION, NumberOfSpeakers.Two, null));
            // A state other than the two queued ones throws a plain Exception rather than
            // returning a refusal.
            Assert.Throws<Exception>(() => validator.IsValid(all, true, enDictationState.DictationFinished, NumberOfSpeakers.Unknown_One, "eng-USA"));
            // A valid result maps to no reject item.
            Assert.Null(AccountSettingValidity.Valid.ToSpeechLiveServiceRejectItem());
        }

        /// <summary>
        /// Wraps the body in a NewDataSet root after a utf-8 declaration and writes it to a
        /// uniquely named temp file. The files are left behind.
        /// </summary>
        static string Write(string body)
        {
            string file = Path.Combine(Path.GetTempPath(), "dictation-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\n<NewDataSet>" + body + "</NewDataSet>");
            return file;
        }

        static string Property(string name, string value)
        {
            return $"<DictationProperties><PropertyIdentifier>{name}</PropertyIdentifier><PropertyValue>{value}</PropertyValue></DictationProperties>";
        }

        [Fact]
        public void DictationPropertiesAreReadAndSavedInTheirOwnFormat()
        {
            // The 500-character Comment means the later save of a much shorter value would leave
            // trailing text behind if the file were not fully replaced.
            string file = Write(Property("Status", "7") + Property("NumberOfSpeakers", "3") + Property("Comment", new string('x', 500)));
            var dictation = new DictationInformation(file);
            // The numeric status 7 reads as QUEUED_FOR_TRANSCRIPTION, and the speaker property
            // reads as an int.
            Assert.Equal(enDictationState.QUEUED_FOR_TRANSCRIPTION, dictation.State);
            Assert.Equal(3, dictation.NumberOfSpeakers);
            dictation.NumberOfSpeakers = null;
            Assert.Null(dictation.NumberOfSpeakers);
            // An absent string property reads as empty and an absent Encrypted reads as false, but
            // an absent DictationType throws.
            Assert.Equal("", dictation.Author);
            Assert.False(dictation.Encrypted);
            Assert.Throws<DictationXmlMissingPropertyException>(() => dictation.DictationType);

            dictation.State = enDictationState.QUEUED_FOR_SR;
            dictation.Author = "BOB";
            dictation.Save();
            string saved = File.ReadAllText(file);
            // Save writes its own declaration without the encoding attribute, and the file still
            // loads afterwards.
            Assert.StartsWith("<?xml version=\"1.0\" standalone=\"yes\"?>", saved);
            var reread = new DictationInformation(file);
            Assert.Equal(enDictationState.QUEUED_FOR_SR, reread.State);
            Assert.Equal("BOB", reread.Author);

            // saving through the locked stream replaces the whole file
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // Reads through the open stream, since FileShare.None lets nothing else open the
                // file until the using block ends.
                var locked = new DictationInformation(stream);
                locked.SetPropertyValue("Comment", "short");
                locked.Save();
            }
            // Reading "short" back through the path shows the locked save replaced the longer
            // content instead of writing over its start.
            Assert.Equal("short", new DictationInformation(file).GetStringPropertyValue("Comment"));

            // Malformed XML fails in the constructor. So does a property with no value, while a
            // non-numeric Status fails only when State is read.
            Assert.Throws<DictationXmlLoadFailedException>(() => new DictationInformation(Write("<DictationProperties>")));
            Assert.Throws<DictationXmlMissingValueException>(() => new DictationInformation(Write("<DictationProperties><PropertyIdentifier>Status</PropertyIdentifier></DictationProperties>")));
            Assert.Throws<DictationXmlInvalidValueException>(() => new DictationInformation(Write(Property("Status", "queued"))).State);
        }
    }
}
