/*
 * Turns the library's callback-style API calls into awaitable tasks and defines the exceptions
 * those tasks fail with. RunAsTask registers a response handler on the call and completes a
 * TaskCompletionSource from inside it. Callers such as ChatWindow can then await the call and
 * handle every failure as an exception.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

using Jalmetro.TachyonNET;

namespace EscalationBrowser
{
    public class TachyonAPICallIOFailureException : Exception
    {
        public TachyonAPICallIOFailureException()
            : base("Tachyon SDK ioFailure")
        {

        }
    }

    public class TachyonAPICallInvalidException : Exception
    {
        public TachyonAPICallInvalidException()
            : base("Tachyon SDK Invalid API Call")
        {

        }
    }

    public class TachyonAPICallResultNullException : Exception
    {
        public TachyonAPICallResultNullException()
            : base("Tachyon SDK null response received")
        {

        }
    }

    /// <summary>
    /// Keeps the full response, so a caller can still inspect it after the call finished with a
    /// result other than OK.
    /// </summary>
    public class TachyonAPICallResultNotOkException<T> : Exception
    {
        public T Response { get; private set; }

        private static string FailedMessage(TResult result)
        {
            return string.Format("Tachyon API call failed with result of {0}", result);
        }

        public TachyonAPICallResultNotOkException(T theResponse, TResult result)
            : base(FailedMessage(result))
        {
            Response = theResponse;
        }
    }

    public static class TachyonAPIExtensions
    {
        //this gives us awaitability
        /// <summary>
        /// Calls tachyon api method and invokes action when data has been received.
        /// </summary>
        public static Task<T> RunAsTask<T>(this TachyonAPICall_t api) where T : new()
        {
            // The task ends in one of five ways: I/O failure, null response, a result field other
            // than OK, an invalid call, or success with the response itself.
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
            Task<T> task = tcs.Task;
            var callResult = api.OnResponse<T>(delegate (T msg, bool ioFail)
                    {
                        if (ioFail)
                        {
                            tcs.SetException(new TachyonAPICallIOFailureException());
                            return;
                        }

                        if (msg == null)
                        {
                            tcs.SetException(new TachyonAPICallResultNullException());
                            return;
                        }

                        //if the response has a field called result that is a TResult, and its not ok
                        FieldInfo apiResultField = msg.GetType().GetField("result");
                        // The result field is looked up by reflection on the response's runtime
                        // type. A response with no public field named result, or whose field does
                        // not hold a TResult, counts as a success. Example: a result equal to
                        // TResult.OK sets the task result. Any other value faults the task with
                        // TachyonAPICallResultNotOkException, which carries that response.
                        if (apiResultField != null)
                        {
                            object value = apiResultField.GetValue(msg);
                            if (value is TResult)
                            {
                                TResult apiResult = (TResult)value;
                                if (apiResult != TResult.OK)
                                {
                                    tcs.SetException(new TachyonAPICallResultNotOkException<T>(msg, apiResult));
                                    return;
                                }
                            }
                        }

                        //ready, since the callback is fired on another thread, set the task result
                        tcs.SetResult(msg);
                    });

            // A null return from OnResponse is treated as an invalid call and faults the task at
            // once. Otherwise the task stays pending until the handler runs.
            if (callResult == null)
            {
                tcs.SetException(new TachyonAPICallInvalidException());
            }
            
            return task;
        }
    }
}
