/*
 * Turns HttpWebRequest's asynchronous Begin/End calls into blocking POST and GET operations. The
 * calling thread starts an operation, then polls every 100 ms until a callback sets requestDone or
 * responseDone. Each operation hands a WorkingObject to its callback, which records failure in
 * Result and a localized message in Error; the caller rethrows that message as an Exception. While
 * a reply streams in, the waiting thread polls the shared UpdateContext's StopRequested, and the
 * callback honours Paused between buffer reads. The done flags are instance fields shared by Post
 * and Get, so each call relies on no other transfer running on the same instance.
 */
using System;
using System.IO;
using System.Net;
using Interop;


/**
 *
 * Sends requests to the update servers and receives their replies
 *
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class HttpTransfer
	{
		/// <summary>
		/// Checked by responseCallback after each buffer write; while it is true the download
		/// thread sleeps in 100 ms steps. UpdateContext.StopRequested sets it while the user is
		/// asked whether to cancel.
		/// </summary>
		private bool paused = false;
		/// <summary>
		/// Set in commandCallback's finally block, so it becomes true on success and on failure
		/// alike.
		/// </summary>
		private bool requestDone = false;
		private bool responseDone = false;

		/// <summary>
		/// Supplies StopRequested, SubscriptionExpired and the Listener that receives download
		/// progress.
		/// </summary>
		private UpdateContext context = null;

		public HttpTransfer(UpdateContext parent)
		{
			context = parent;
		}

		public bool Paused
		{
			get { return paused; }
			set { paused = value; }
		}

		/// <summary>
		/// Sends inputParam as a form-encoded POST body and, only when outputData is not null,
		/// copies the reply into it. Failures throw an Exception carrying a localized message. A
		/// confirmed stop throws UpdateCancelledException, but only while the reply is being
		/// received; the request phase is not checked for cancellation.
		/// </summary>
		public void Post(String inputURI, String inputParam, Stream outputData)
		{
			HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(inputURI);
			// Timeout is in milliseconds: 45000 is 45 seconds.
			request.Timeout = 45000;
			request.MaximumAutomaticRedirections = 5;
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.AllowWriteStreamBuffering = true;

			WorkingObject wo = new WorkingObject();
			wo.Request = request;
			wo.InputParam = inputParam;

			// Reset before BeginGetRequestStream so the loop below waits for this call's callback
			// and not for a flag left by an earlier Post.
			requestDone = false;

			request.BeginGetRequestStream(new AsyncCallback(this.commandCallback), wo);

			while (requestDone == false)
				System.Threading.Thread.Sleep(100);

			if (wo.Result == true)
				throw new Exception(wo.Error);

			if (outputData != null)
			{
				// A fresh WorkingObject keeps the request phase's Result and Error from carrying
				// over into the reply phase.
				wo = new WorkingObject();
				wo.Request = request;
				wo.OutputData = outputData;

				responseDone = false;

				request.BeginGetResponse(new AsyncCallback(this.responseCallback), wo);
				// this thread will handle stop token
				while (responseDone == false)
				{
					// Reading StopRequested clears the pending request and may show a confirmation
					// dialog, so it is read once per 100 ms pass.
					if (context.StopRequested == true)
					{
						// cancel requested

						// stop response receiving thread
						request.Abort();

						// Clearing Paused lets a callback sleeping in its pause loop reach its
						// finally block and set responseDone. A confirmed cancel leaves Paused
						// true, so without this the wait below would never end.
						Paused = false;
						while (responseDone == false)
						{
							System.Threading.Thread.Sleep(100);
						}

						// Thrown only after the callback has closed the response and its stream.
						throw new UpdateContext.UpdateCancelledException();
					}
					System.Threading.Thread.Sleep(100);
				}

				if (wo.Result == true)
					throw new Exception(wo.Error);
			}
		}

		/// <summary>
		/// Downloads inputURI into outputData, with the same wait, cancel and error handling as the
		/// reply half of Post. Paused is cleared first so a flag left by an earlier transfer cannot
		/// stall the new download.
		/// </summary>
		public void Get(String inputURI, Stream outputData)
		{
			Paused = false;

			HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(inputURI);
			request.Timeout = 45000;
			request.MaximumAutomaticRedirections = 5;

			WorkingObject wo = new WorkingObject();
			wo.Request = request;
			wo.OutputData = outputData;

			responseDone = false;

			request.BeginGetResponse(new AsyncCallback(this.responseCallback), wo);
			// this thread will handle stop token
			while (responseDone == false)
			{
				if (context.StopRequested == true)
				{
					// cancel requested

					// stop response receiving thread
					request.Abort();

					Paused = false;
					while (responseDone == false)
					{
						System.Threading.Thread.Sleep(100);
					}

					throw new UpdateContext.UpdateCancelledException();
				}
				System.Threading.Thread.Sleep(100);
			}

			if (wo.Result == true)
				throw new Exception(wo.Error);
		}

		/// <summary>
		/// Runs when the request stream is ready. It writes InputParam as ASCII bytes, then closes
		/// the stream so the body is sent. Errors are stored in wo rather than thrown, because an
		/// exception in the callback would not reach the thread waiting in Post.
		/// </summary>
		private void commandCallback(IAsyncResult asynchronousResult)
		{
			WorkingObject wo = (WorkingObject)asynchronousResult.AsyncState;
			HttpWebRequest request = wo.Request;

			Stream postStream = null;

			try
			{
				postStream = request.EndGetRequestStream(asynchronousResult);

				System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

				// Convert the string into an array of bytes.
				byte[] bufferArray = encoding.GetBytes(wo.InputParam);

				// Write data to server via request stream
				postStream.Write(bufferArray, 0, wo.InputParam.Length);
			}
			catch (WebException wee)
			{
				wo.Result = true;

				// ProtocolError means the server answered with an HTTP error status. A 402 also
				// marks the subscription as expired in the shared context, and any unlisted status
				// becomes internal error 1. Other failures, such as timeouts or name resolution,
				// are reported as being unable to reach the update server.
				if (wee.Status == WebExceptionStatus.ProtocolError)
				{

					switch (((HttpWebResponse)wee.Response).StatusCode)
					{

						case HttpStatusCode.PaymentRequired:

							context.SubscriptionExpired = true;
							wo.Error = Localizer.GetString("M.Error.SubscriptionExpired");
							break;

						case HttpStatusCode.Forbidden:

							wo.Error = Localizer.GetString("M.Error.UnableToTransferSubscription");
							break;

						case HttpStatusCode.Unauthorized:

							wo.Error = Localizer.GetString("M.Error.CannotAuthenticate");
							break;

						default:

							wo.Error = String.Format(Localizer.GetString("M.Error.InternalError"), "1");
							break;
					}
				}
				else
				{
					wo.Error = Localizer.GetString("M.Error.UnableToConnectToUpdateServer");
				}
			}
			catch (Exception)
			{
				wo.Result = true;
				wo.Error = String.Format(Localizer.GetString("M.Error.InternalError"), "2");
			}
			finally
			{
				if (postStream != null)
					postStream.Close();

				// Set last, after the stream is closed, so Post continues only once the callback
				// has finished with the request.
				requestDone = true;
			}
		}

		/// <summary>
		/// Reads the reply in 4096-byte chunks and reports the running byte total after each chunk.
		/// For example, a 10000-byte reply reports 0, 4096, 8192 and then 10000, provided every
		/// read fills the buffer.
		/// </summary>
		private void responseCallback(IAsyncResult asynchronousResult)
		{
			WorkingObject wo = (WorkingObject)asynchronousResult.AsyncState;

			Stream streamResponse = null;
			HttpWebResponse response = null;

			try
			{

				HttpWebRequest request = wo.Request;
				response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
				streamResponse = response.GetResponseStream();

				// output message progress to client
				context.Listener.ReportProgress(0);

				byte[] Buffer = new byte[4096];
				int bytesRead;
				int n = 0;

				while ((bytesRead = streamResponse.Read(Buffer, 0, Buffer.Length)) > 0)
				{
					n = n + bytesRead;

					// output message progress to client
					context.Listener.ReportProgress(n);

					// The chunk is written before the pause check, so data already read is kept
					// while the user decides whether to cancel.
					wo.OutputData.Write(Buffer, 0, bytesRead);

					// if asked to wait then sleep...
					while (Paused == true)
						System.Threading.Thread.Sleep(100);
				}
			}
			catch (WebException we)
			{
				wo.Result = true;

				if (we.Status == WebExceptionStatus.ProtocolError)
				{

					// Same status mapping as commandCallback, except that an unlisted status
					// reports internal error 21 and any non-protocol failure reports a connection
					// error.
					switch (((HttpWebResponse)we.Response).StatusCode)
					{

						case HttpStatusCode.PaymentRequired:

							context.SubscriptionExpired = true;

							wo.Error = Localizer.GetString("M.Error.SubscriptionExpired");
							break;

						case HttpStatusCode.Forbidden:

							wo.Error = Localizer.GetString("M.Error.UnableToTransferSubscription");
							break;

						case HttpStatusCode.Unauthorized:

							wo.Error = Localizer.GetString("M.Error.CannotAuthenticate");
							break;

						default:

							wo.Error = String.Format(Localizer.GetString("M.Error.InternalError"), "21");
							break;
					}
				}
				else
				{
					wo.Error = Localizer.GetString("M.Error.ConnectionError");
				}
			}
			catch (System.Net.Sockets.SocketException)
			{
				// A socket failure raised outside a WebException also counts as a connection
				// error. Anything else, such as a failure writing to OutputData, becomes internal
				// error 3.
				wo.Result = true;
				wo.Error = Localizer.GetString("M.Error.ConnectionError");
			}
			catch (Exception)
			{
				wo.Result = true;
				wo.Error = String.Format(Localizer.GetString("M.Error.InternalError"), "3");
			}
			finally
			{
				if (streamResponse != null)
					streamResponse.Close();
				if (response != null)
					response.Close();

				// Set after the stream and the response are both closed; Post and Get wait for
				// this flag before rethrowing or returning.
				responseDone = true;
			}
		}

		/// <summary>
		/// Per-operation state passed to a callback through AsyncState. Result true means failure,
		/// and Error then holds the message to show.
		/// </summary>
		public class WorkingObject
		{
			public HttpWebRequest Request = null;
			public String InputParam = "";
			public Stream OutputData = null;

			public String Error = "";
			public bool Result = false;

			public WorkingObject()
			{
			}
		}
	}
}
