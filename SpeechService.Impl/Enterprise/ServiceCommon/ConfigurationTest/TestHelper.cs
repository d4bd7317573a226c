/*
 * ValidateConfiguration turns a list of steps into one result per step, in the same order, each
 * tagged with the step's StepID. CreateResponse serializes those results, the service name and an
 * overall Pass or Fail into a JSON HTTP response. Callers choose GetSuccessResponse or
 * GetFailureResponse themselves, since nothing here derives the overall result from the steps.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Zentevik.GALNENIA.SpeechExec;

namespace Enterprise.ServiceCommon.ConfigurationTest
{
    /// <summary>
    /// Runs configuration test steps and builds the test page answer.
    /// </summary>
    public static class TestHelper
    {
        /// <summary>
        /// Runs the steps in order; a step that throws fails with the exception message.
        /// </summary>
        public static List<TestStepResult> ValidateConfiguration(List<TestStep> steps)
        {
            Trace.LogEnter(nameof(TestHelper), nameof(ValidateConfiguration));

            var results = new List<TestStepResult>();
            // Once a step that asks for it has failed, every later step gets a Skipped result
            // without running.
            bool skipRest = false;
            foreach (TestStep step in steps)
            {
                TestStepResult result;
                if (skipRest)
                {
                    result = new TestStepResult(false, string.Empty) { StepResult = TestStepResult.Skipped };
                }
                else
                {
                    try
                    {
                        result = step.Execute();
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                        result = new TestStepResult(false, ex.Message);
                    }

                    // Set only for steps that run, and never reset once true. Example: steps A, B
                    // and C, where B fails with the flag set, give A's result, Fail for B and
                    // Skipped for C; if B lacks the flag, C still runs.
                    skipRest = step.SkipFollowingStepsOnFailure && result.StepResult == TestStepResult.Fail;
                }

                // Overwritten on every result, skipped ones included, so each result carries its
                // step's id.
                result.StepID = step.StepID;
                results.Add(result);
            }

            return results;
        }

        /// <summary>
        /// 200 with the step results.
        /// </summary>
        public static HttpResponseMessage GetSuccessResponse(List<TestStepResult> results, string serviceName)
        {
            return CreateResponse(HttpStatusCode.OK, TestStepResult.Pass, results, serviceName);
        }

        /// <summary>
        /// 500 with the step results.
        /// </summary>
        public static HttpResponseMessage GetFailureResponse(List<TestStepResult> results, string serviceName)
        {
            return CreateResponse(HttpStatusCode.InternalServerError, TestStepResult.Fail, results, serviceName);
        }

        private static HttpResponseMessage CreateResponse(HttpStatusCode statusCode, string overallResult, List<TestStepResult> results, string serviceName)
        {
            Trace.LogEnter(nameof(TestHelper), nameof(CreateResponse), "{0}: {1}", serviceName, overallResult);

            // The anonymous object becomes JSON with the properties Service, Result and Steps.
            string json = JsonConvert.SerializeObject(new { Service = serviceName, Result = overallResult, Steps = results });
            return new HttpResponseMessage(statusCode) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        }
    }
}
