/*
 * Starts the built connector exe under mono in console mode, gathers its stdout and stderr into
 * one buffer, and stops it by writing an empty line to its stdin. The static helpers work on the
 * database named by the config file: Db opens a context, SetSettings writes name/value pairs and
 * Row reads one dictation row. WriteDictation and Queue create a dictation on disk and queue it
 * through POST /dictations as its author. The constructor returns only after the exe prints its
 * ready prompt, so callers may queue at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using SpeechService.Common.Data;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SpeechService.Tests.Service
{
    /// <summary>
    /// The service exe started as its users start it (`mono ...exe console`), ENTER on its stdin stops it.
    /// </summary>
    public sealed class ServiceProcess : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public ServiceProcess()
        {
            // The Debug net48 build output in the repository; the exe must have been built before
            // the tests run.
            string folder = Path.Combine(Stack.Repo, "SpeechService.SpeechLiveServiceConnector/bin/Debug/net48");
            var start = new ProcessStartInfo("mono", "SpeechService.SpeechLiveServiceConnector.exe console")
            {
                WorkingDirectory = folder, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            process = Process.Start(start);
            // The handlers run on other threads, so the buffer is locked both here and in Output.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            // Asynchronous reading starts only after both handlers are attached, so no line is
            // missed.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The service prints this prompt once it is ready; the wait then times out with the
            // given description if it never appears.
            Stack.WaitUntil(() => Output.Contains("press ENTER to exit"), 30, "the service to start");
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public bool HasExited => process.HasExited;

        /// <summary>
        /// Presses ENTER and waits (bounded) for the exe to end; its exit code.
        /// </summary>
        public int Stop()
        {
            // Writing to the stdin of an exited process would throw, so ENTER is sent only while
            // it runs.
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine();
                process.StandardInput.Flush();
            }
            // The bounded wait fails the test with the captured output; the parameterless wait
            // that follows lets the asynchronous output handlers finish before ExitCode is read.
            Assert.True(process.WaitForExit(20000), "the service did not stop on ENTER: " + Output);
            process.WaitForExit();
            return process.ExitCode;
        }

        public void Dispose()
        {
            // The process is killed only if it is still running, so Dispose after a clean Stop
            // does nothing more than release the handle.
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.Dispose();
        }

        /// <summary>
        /// An open context on the database the stored config file names (the one the service uses).
        /// </summary>
        public static Entities Db() => new ModelHelper().GetDBContext();

        public static void SetSettings(Entities context, params string[] nameValuePairs)
        {
            var settings = new SettingRepository(context);
            // Arguments come in name/value pairs; an odd count throws IndexOutOfRangeException on
            // the last name before SaveChanges, so nothing is saved.
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                settings.SetSettingValue(nameValuePairs[i], nameValuePairs[i + 1]);
            }
            settings.SaveChanges();
        }

        /// <summary>
        /// Returns null once the row is gone, which the queue tests use as the sign that a
        /// dictation was dequeued.
        /// </summary>
        public static DICTATION Row(Guid id)
        {
            using (Entities context = Db())
            {
                return new DictationRepository(context).GetDictation(id);
            }
        }

        /// <summary>
        /// A dictation (audio and its management xml) as a client leaves it in the folder.
        /// </summary>
        public static string WriteDictation(string folder, string name, bool withAudio = true)
        {
            Directory.CreateDirectory(folder);
            string audio = Path.Combine(folder, name + ".dss");
            if (withAudio)
            {
                // 3000 random bytes serve as the audio content, so an upload can be checked by
                // comparing bytes.
                byte[] bytes = new byte[3000];
                new Random().NextBytes(bytes);
                File.WriteAllBytes(audio, bytes);
            }
            // The management XML holds a single Status property and is written even when the audio
            // is left out.
            File.WriteAllText(audio + ".xml", "<?xml version=\"1.0\" standalone=\"yes\"?>\n<NewDataSet>\n  <DictationProperties><PropertyIdentifier>Status</PropertyIdentifier><PropertyValue>0</PropertyValue></DictationProperties>\n</NewDataSet>\n");
            return audio;
        }

        /// <summary>
        /// Queues the dictation for transcription through POST /dictations, as its author does.
        /// </summary>
        public static Guid Queue(string audio, int numberOfSpeakers = 1)
        {
            Guid id = Guid.NewGuid();
            string hash;
            using (var sha = SHA256.Create())
            {
                // The hash is the SHA-256 of the XML file's bytes, not of the audio, sent Base64
                // encoded as LocalHashInBase64.
                hash = Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(audio + ".xml")));
            }
            var dictation = new NewSpeechServiceDictation
            {
                DictationID = id, DictationUri = audio, ClientType = SpeechServiceClientType.SpeechClient,
                RequestedState = (int)enDictationState.QUEUED_FOR_TRANSCRIPTION, NumberOfSpeakers = numberOfSpeakers, LocalHashInBase64 = hash
            };
            string body = Newtonsoft.Json.JsonConvert.SerializeObject(dictation);
            HttpResponseMessage response = Stack.Send(HttpMethod.Post, "dictations", body, user: Stack.Author, password: Stack.AuthorPassword);
            // Any status other than OK fails the test with the status and response body.
            Assert.True(response.StatusCode == HttpStatusCode.OK, "POST /dictations: " + response.StatusCode + " " + response.Body());
            return id;
        }
    }
}
