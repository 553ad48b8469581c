// Stands in for the update server that the updater asks for new virus definitions and software, and
// for the licence authority behind it, which here always refuses the licence.
// Usage: UpdateServer.exe PORT [FOLDER]; FOLDER (default: "updateserver" beside this program) holds the
// database (*.dat, the scan engine's format) and the software package (*-a.b.c.cab) that it serves.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

static class UpdateServer
{
	static string folder;

	static void Main(string[] args)
	{
		folder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updateserver"));
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
		listener.Start();
		Console.WriteLine("listening on http://127.0.0.1:{0}/ serving {1}", args[0], folder);
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			ThreadPool.QueueUserWorkItem(delegate { Answer(context); });
		}
	}

	// POST with NEW_KEY = key request, other POST = update check, GET = a file named in the check's answer.
	static void Answer(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		string what = "check";
		try
		{
			string form = new StreamReader(request.InputStream, Encoding.ASCII).ReadToEnd();
			if (request.HttpMethod == "GET")
			{
				string file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(request.Url.AbsolutePath)));
				what = "file";
				if (File.Exists(file))
					Send(response, 200, File.ReadAllBytes(file));
				else
					Send(response, 404, Encoding.ASCII.GetBytes("no such file"));
			}
			else if (Field(form, "NEW_KEY") != null)
			{
				// The licence is refused: 402 is what the updater reads as an expired subscription.
				what = "key";
				Send(response, 402, Encoding.ASCII.GetBytes("subscription expired"));
			}
			else
				Send(response, 200, Encoding.ASCII.GetBytes(CheckAnswer(request, form)));
			Console.WriteLine("{0} {1} ({2}) -> {3}", request.HttpMethod, request.RawUrl, what, response.StatusCode);
			response.Close();
		}
		catch (Exception e)
		{
			// The client sees the connection drop, which the updater reports as a connection error.
			Console.WriteLine("{0} {1} ({2}) failed: {3}", request.HttpMethod, request.RawUrl, what, e.Message);
			response.Abort();
		}
	}

	// The XML the updater's UpdateResponse parses. The subscription expired yesterday, the state is 0
	// (not subscribed) and no key is given: that is the licence refusal. The rest comes from the files.
	static string CheckAnswer(HttpListenerRequest request, string form)
	{
		string at = request.Url.GetLeftPart(UriPartial.Authority) + "/";
		string database = Pick("*.dat"), software = Pick("*.cab");
		string name = software == null ? "-0.0.0" : Path.GetFileNameWithoutExtension(software);
		return "<?xml version=\"1.0\"?><avupdate><product><license_information>"
			+ "<devicechanged>0</devicechanged>"
			+ "<ticketnumber>" + SecurityElement.Escape(Field(form, "AVS_ID_CODE") ?? "") + "</ticketnumber>"
			+ "<servicestate>0</servicestate><key></key>"
			+ "<servicewarningnotification>10</servicewarningnotification>"
			+ "<servicecriticalwarningnotification>5</servicecriticalwarningnotification>"
			+ "<updatewarningnotification>3</updatewarningnotification>"
			+ "<updatecriticalwarningnotification>7</updatecriticalwarningnotification>"
			+ "</license_information><software>"
			+ "<version>" + name.Substring(name.LastIndexOf('-') + 1) + "</version>"
			+ "<size>" + Size(software) + "</size><filename>" + at + Path.GetFileName(software) + "</filename>"
			+ "</software><database>"
			+ "<lastsignatureid>" + DatabaseVersion(database) + "</lastsignatureid>"
			+ "<softwareversionrequired>0.0.0</softwareversionrequired>"
			+ "<size>" + Size(database) + "</size><filename>" + at + Path.GetFileName(database) + "</filename>"
			+ "</database>"
			+ "<subscriptionexpires>" + DateTime.Today.AddDays(-1).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) + "</subscriptionexpires>"
			+ "</product></avupdate>";
	}

	// The database's version as the scan engine reads it: its first line that is neither empty nor
	// a '#' comment is "version N".
	static string DatabaseVersion(string database)
	{
		if (database != null)
			foreach (string line in File.ReadAllLines(database))
				if (line != "" && line[0] != '#')
					return line.StartsWith("version ") ? line.Substring(8).Trim() : "";
		return "";
	}

	static string Pick(string pattern)
	{
		string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : new string[0];
		return files.Length > 0 ? files[0] : null;
	}

	static long Size(string file)
	{
		return file == null ? 0 : new FileInfo(file).Length;
	}

	static string Field(string form, string name)
	{
		foreach (string pair in form.Split('&'))
			if (pair.StartsWith(name + "="))
				return pair.Substring(name.Length + 1);
		return null;
	}

	static void Send(HttpListenerResponse response, int status, byte[] body)
	{
		response.StatusCode = status;
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
	}
}
