// Stand-in host program (the phone): boots the Android stand-in with the app, starts its launcher activity and plays the person: reads typed commands, writes the screen as text after each step.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;

namespace SoldeTor.Device
{
	static class Program
	{
		const string Help = @"Commands ([ref] is the [n] shown on the screen, an element's name, or its text):
  show                      show the screen again
  tap <ref>                 tap a button, label, switch, list row, tab, toolbar item or menu
  type <ref> <text>         type text into an entry (replaces what it holds; nothing after <ref> clears it)
  choose <button>           tap a button of the open alert or action sheet
  back | home | resume      the phone's Back and Home keys; bring the app back (sleep/resume)
  launch                    tap the app's icon on the home screen
  notification <n> [action] tap a posted notification (n as listed), or one of its actions (number or title)
  link <url> [payload]      the current web view follows a link, e.g. xpc://closeview; a bridge command's payload
                            given as text is sent as the page does (Base64), e.g. link xpc://searchcontacts Carla
  js <name>.<method> [args] the page's script calls a JavaScript interface, e.g. js jsBridge.callxpc xpc://closeview
  push key=value ...        a push message arrives (the FCM broadcast), e.g. push alert=""Hi"" data={""MessageType"":""1""}
  gsm <number>|answer|end   an ordinary (GSM) call rings the phone from a number; the person answers it; it ends
  share <file> [mime]       share an image into the app
  camera <image file>       hold a picture in front of the camera while the app's scanner view is open
  grant|deny <permission>   in the phone's app settings: allow or deny a permission (camera, RECORD_AUDIO, ...); back returns
                            (grant|deny overlay: in its display-over-other-apps settings)
  contact <name> [[type=]number ...] [[type=]e-mail ...] [photo file]
                            add a contact to the phone's address book (types: home, work, mobile, other, ...; a number
                            is mobile, an e-mail home unless typed), e.g. contact ""Dora Diehl"" work=+49301234 work=dora@example.com dora.png
  pick <file>               in the phone's gallery: pick a picture
  photo <file>              in the phone's camera app: take the picture (it is written where the app asked)
  shortcut [n|label]        list the home-screen shortcuts / use one
  widget [button]           put the widget on the home screen and show it / tap one of its buttons (by id name)
  wait <seconds|text>       wait some seconds, or until the text shows on the screen (at most 30 s)
  quit                      the app's process ends; the program exits
  help                      this list";

		static int settleMillis = 700;
		static Screen screen;
		static int shownEvents;
		static bool trace;

		static int Main(string[] args) => Run(args, typeof(CALBEREL.SoldeTor.App).Assembly);

		internal static int Run(string[] args, Assembly app)
		{
			TextReader input = Console.In;
			var echo = Console.IsInputRedirected;
			string data = null;
			var fresh = false;
			for (var i = 0; i < args.Length; i++)
				switch (args[i])
				{
					case "--script": input = File.OpenText(args[++i]); echo = true; break;
					case "--data": data = Path.GetFullPath(args[++i]); break;
					case "--fresh": fresh = true; break;
					case "--settle": settleMillis = int.Parse(args[++i]); break;
					case "--trace": trace = true; break;
					default:
						Console.WriteLine("usage: Device [--data folder] [--fresh] [--script file] [--settle millis] [--trace]\n  --fresh empties the data folder (default: <temp>/soldetor-phone) first; --trace shows all the phone records (activities, services, broadcasts, whole crashes);\n  commands come from stdin or the script.\n" + Help);
						return args[i] == "--help" ? 0 : 2;
				}
			if (fresh && Directory.Exists(data ??= Path.Combine(Path.GetTempPath(), "soldetor-phone"))) Directory.Delete(data, true);
			AndroidHost.Boot(app, data, AppContext.BaseDirectory);
			Console.WriteLine($"phone booted: {AndroidHost.PackageName} {AndroidHost.VersionName}, data in {AndroidHost.DataDirectory}; type help for the commands");
			Try(() => AndroidHost.Run(AndroidHost.StartLauncher));
			Show();
			string line;
			while ((line = input.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (echo) Console.WriteLine("> " + line);
				if (!Execute(line)) break;
			}
			if (line == null) { AndroidHost.Quit(); AndroidHost.WaitIdle(); }
			Console.Out.Flush();
			System.Environment.Exit(0);
			return 0;
		}

		static void Try(Action action)
		{
			try { action(); }
			catch (Exception e)
			{
				while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
				Console.WriteLine("! " + e.Message);
			}
		}

		/// <summary>Waits until the main thread is idle and the screen text stays the same for a while, then writes what happened and the screen.</summary>
		static void Show()
		{
			var end = DateTime.UtcNow.AddSeconds(30);
			string last = null;
			var stableSince = DateTime.UtcNow;
			while (DateTime.UtcNow < end)
			{
				AndroidHost.WaitIdle(2000);
				var now = AndroidHost.Run(Screen.Build);
				if (now.ToString() != last) { last = now.ToString(); screen = now; stableSince = DateTime.UtcNow; }
				else if ((DateTime.UtcNow - stableSince).TotalMilliseconds >= settleMillis) break;
				Thread.Sleep(100);
			}
			var events = AndroidHost.Events;
			foreach (var (kind, text) in events.Skip(shownEvents).Where(e => trace || e.Kind is "toast" or "intent" or "crash" or "notification" or "permission-request" or "gsm"))
				Console.WriteLine($"-- {kind}: {(kind == "crash" && !trace ? text.Split('\n')[0] : text)}");
			shownEvents = events.Count;
			Console.Write(screen.ToString());
			Console.WriteLine();
		}

		static Item Find(string reference, Func<Item, bool> can)
		{
			var items = screen.Items;
			var found = int.TryParse(reference, out var n) && n >= 1 && n <= items.Count ? items[n - 1]
				: items.Where(can).FirstOrDefault(i => string.Equals(i.Name, reference, StringComparison.OrdinalIgnoreCase))
				?? items.Where(can).FirstOrDefault(i => string.Equals(i.Text, reference, StringComparison.OrdinalIgnoreCase))
				?? items.Where(can).FirstOrDefault(i => i.Text?.IndexOf(reference, StringComparison.OrdinalIgnoreCase) >= 0);
			if (found == null || !can(found)) throw new InvalidOperationException($"nothing on the screen answers to '{reference}' that way");
			return found;
		}

		static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

		/// <summary>Splits on spaces outside "quotes" (the quotes stay in the words).</summary>
		static List<string> Words(string s)
		{
			var words = new List<string>();
			var current = new System.Text.StringBuilder();
			var quoted = false;
			foreach (var c in s + " ")
			{
				if (c == '"') quoted = !quoted;
				if (c != ' ' || quoted) current.Append(c);
				else if (current.Length > 0) { words.Add(current.ToString()); current.Clear(); }
			}
			return words;
		}

		static bool Execute(string line)
		{
			var space = line.IndexOf(' ');
			var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
			var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
			if (command == "help") { Console.WriteLine(Help); return true; }
			Try(() =>
			{
				switch (command)
				{
					case "show": break;
					case "tap": var tap = Find(Unquote(rest), i => i.Tap != null); AndroidHost.Run(tap.Tap); break;
					case "type":
						var split = rest.StartsWith("\"") ? rest.IndexOf('"', 1) + 1 : rest.IndexOf(' ');
						var field = Find(Unquote(split <= 0 ? rest : rest.Substring(0, split)), i => i.Type != null);
						var value = split <= 0 ? string.Empty : Unquote(rest.Substring(split).Trim());
						AndroidHost.Run(() => field.Type(value));
						break;
					case "choose": var choice = Find(Unquote(rest), i => i.Name == "choice"); AndroidHost.Run(choice.Tap); break;
					case "back": AndroidHost.Back(); break;
					case "home": AndroidHost.Home(); break;
					case "resume": AndroidHost.Resume(); break;
					case "launch": AndroidHost.Run(AndroidHost.StartLauncher); break;
					case "notification": Notification(Words(rest)); break;
					case "link": Link(rest); break;
					case "js": Js(Words(rest)); break;
					case "push": Push(Words(rest)); break;
					case "gsm": Gsm(Unquote(rest)); break;
					case "share": Share(Words(rest)); break;
					case "camera": Camera(Unquote(rest)); break;
					case "contact": Contact(Words(rest)); break;
					case "grant" when rest == "overlay": case "deny" when rest == "overlay":
						PhoneScreen(Android.Provider.Settings.ActionManageOverlayPermission, "display-over-other-apps settings");
						AndroidHost.CanDrawOverlays = command == "grant";
						break;
					case "grant": case "deny":
						PhoneScreen(Android.Provider.Settings.ActionApplicationDetailsSettings, "settings");
						var permission = rest.Contains('.') ? rest : "android.permission." + rest.ToUpperInvariant();
						if (command == "grant") AndroidHost.Grant(permission); else AndroidHost.Revoke(permission);
						break;
					case "pick":
						PhoneScreen(Intent.ActionGetContent, "gallery");
						AndroidHost.ClosePhoneScreen(Android.App.Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(Existing(rest)))));
						break;
					case "photo":
						var output = PhoneScreen(Android.Provider.MediaStore.ActionImageCapture, "camera").GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri ?? throw new InvalidOperationException("the app asked the camera for no output file");
						using (var photo = File.OpenRead(Existing(rest))) using (var to = AndroidHost.ContentResolver.OpenOutputStream(output)) photo.CopyTo(to);
						AndroidHost.ClosePhoneScreen(Android.App.Result.Ok, null);
						break;
					case "shortcut": Shortcut(Unquote(rest)); break;
					case "widget": Widget(Unquote(rest)); break;
					case "wait":
						if (double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds)) Thread.Sleep(TimeSpan.FromSeconds(seconds));
						else for (var end = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < end && !AndroidHost.Run(Screen.Build).ToString().Contains(Unquote(rest)); ) Thread.Sleep(200);
						break;
					case "quit": AndroidHost.Quit(); break;
					default: throw new InvalidOperationException($"unknown command '{command}'; type help");
				}
			});
			Show();
			return command != "quit";
		}

		static void Notification(List<string> words)
		{
			var posted = AndroidHost.NotificationManager.Posted;
			if (words.Count == 0 || !int.TryParse(words[0], out var n) || n < 1 || n > posted.Count) throw new InvalidOperationException($"give the notification's number (1 to {posted.Count}) as listed");
			var (tag, id, notification) = posted[n - 1];
			var action = -1;
			if (words.Count > 1)
			{
				var name = Unquote(string.Join(" ", words.Skip(1)));
				action = int.TryParse(name, out var a) ? a - 1 : notification.Actions.ToList().FindIndex(x => string.Equals(x.Title, name, StringComparison.OrdinalIgnoreCase));
				if (action < 0 || action >= notification.Actions.Count) throw new InvalidOperationException($"the notification has no action '{name}'");
			}
			AndroidHost.Run(() => AndroidHost.NotificationManager.Tap(id, tag, action));
		}

		static Android.Webkit.WebView CurrentWebView() => screen.WebViews.LastOrDefault() ?? throw new InvalidOperationException("the screen shows no web view");

		/// <summary>The page follows a link; "xpc://command payload" sends the payload as the page's script does, Base64 of its UTF-8 as the query.</summary>
		static void Link(string rest)
		{
			var web = CurrentWebView();
			var space = rest.IndexOf(' ');
			var url = space < 0 ? rest : rest.Substring(0, space) + "?" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Unquote(rest.Substring(space + 1).Trim())));
			AndroidHost.Run(() => Screen.Follow(web, url));
		}

		/// <summary>The page's script calls an interface the app added; like a browser, it runs on the web view's own thread, not the main one.</summary>
		static void Js(List<string> words)
		{
			var web = CurrentWebView();
			var dot = words.Count == 0 ? -1 : words[0].IndexOf('.');
			if (dot <= 0) throw new InvalidOperationException("give <interface>.<method>, e.g. jsBridge.callxpc");
			var args = words.Skip(1).Select(w => (object)(w == "true" || w == "false" ? bool.Parse(w) : Unquote(w))).ToArray();
			var result = Task.Run(() => web.CallJavascriptInterface(words[0].Substring(0, dot), words[0].Substring(dot + 1), args)).Result;
			if (result != null) Console.WriteLine("-- js returned: " + result);
		}

		const string PushAction = "com.google.android.c2dm.intent.RECEIVE";

		/// <summary>A push arrives: Google Play services sends it as an ordered broadcast to the receivers that take it.</summary>
		static void Push(List<string> words)
		{
			var intent = new Intent(PushAction);
			foreach (var word in words)
			{
				var eq = word.IndexOf('=');
				if (eq <= 0) throw new InvalidOperationException($"'{word}' is not key=value");
				// The intent carries only the typed key=value extras, all as strings, where a real
				// push from Google Play services also carries extras of its own such as from and
				// google.message_id.
				intent.PutExtra(word.Substring(0, eq), Unquote(word.Substring(eq + 1)));
			}
			if (!AndroidHost.Manifest.Receivers.Any(r => r.Filters.Any(f => f.Matches(intent, false))))
				Console.WriteLine($"-- no receiver of the app's manifest takes {PushAction}");
			AndroidHost.SendBroadcast(AndroidHost.Application, intent, true);
		}

		static string gsmNumber;

		/// <summary>The phone's own line: a GSM call rings from a number, is answered, ends (the telephony manager tells the app's listeners).</summary>
		static void Gsm(string what)
		{
			var telephony = (Android.Telephony.TelephonyManager)AndroidHost.GetSystemService(Context.TelephonyService);
			if (what.Length == 0) throw new InvalidOperationException("give the calling number, answer or end");
			if (what == "answer") telephony.SetCallState(Android.Telephony.CallState.Offhook, gsmNumber);
			else if (what == "end") telephony.SetCallState(Android.Telephony.CallState.Idle, gsmNumber);
			else telephony.SetCallState(Android.Telephony.CallState.Ringing, gsmNumber = what);
		}

		static string Existing(string file) => File.Exists(file = Path.GetFullPath(Unquote(file))) ? file : throw new FileNotFoundException("no such file: " + file);

		/// <summary>The phone's own screen the person acts in (settings, gallery, camera), when it is in front.</summary>
		static Intent PhoneScreen(string action, string name) => AndroidHost.PhoneScreen is Intent shown && shown.Action == action ? shown : throw new InvalidOperationException($"the phone's {name} screen is not open");

		/// <summary>The camera sees a picture: the open scanner view gets it as a frame (on the camera's thread, not the main one) and decodes it.</summary>
		static void Camera(string file)
		{
			var scanner = screen.Scanners.LastOrDefault() ?? throw new InvalidOperationException("the screen shows no camera preview");
			using var bitmap = SkiaSharp.SKBitmap.Decode(Existing(file)) ?? throw new InvalidOperationException("not a picture: " + file);
			using var bgra = bitmap.Copy(SkiaSharp.SKColorType.Bgra8888);
			// The scanner gets the whole picture as one BGRA frame at the picture's size, where a
			// real Android camera preview delivers frames in a YUV format such as NV21 at the
			// preview's size.
			var frame = new ZXing.RGBLuminanceSource(bgra.Bytes, bgra.Width, bgra.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);
			if (Task.Run(() => scanner.ProcessFrame(frame)).Result == null) Console.WriteLine("-- camera: the scanner read no code");
		}

		/// <summary>The person adds a contact in the phone's contacts app: it goes into the address book the app reads.</summary>
		static void Contact(List<string> words)
		{
			if (words.Count == 0) throw new InvalidOperationException("give the contact's name");
			var book = new Xamarin.Contacts.AddressBook(AndroidHost.Application).ToList();
			var name = Unquote(words[0]);
			var space = name.LastIndexOf(' ');
			var contact = new Xamarin.Contacts.Contact { Id = (book.Count + 1).ToString(), DisplayName = name, FirstName = space < 0 ? null : name.Substring(0, space), LastName = name.Substring(space + 1) };
			foreach (var word in words.Skip(1).Select(Unquote))
			{
				var eq = word.IndexOf('=');
				var type = eq > 0 ? word.Substring(0, eq) : null;
				var value = word.Substring(eq + 1);
				if (value.Contains('@')) contact.Emails.Add(new Xamarin.Contacts.Email { Address = value, Type = type == null ? Xamarin.Contacts.EmailType.Home : Enum.Parse<Xamarin.Contacts.EmailType>(type, true) });
				else if (File.Exists(value)) contact.Photo = File.ReadAllBytes(value);
				else contact.Phones.Add(new Xamarin.Contacts.Phone { Number = value, Type = type == null ? Xamarin.Contacts.PhoneType.Mobile : Enum.Parse<Xamarin.Contacts.PhoneType>(type, true) });
			}
			book.Add(contact);
			Xamarin.Contacts.AddressBook.Write(book);
			Console.WriteLine($"-- contacts: {name} added (id {contact.Id}, {book.Count} in the address book)");
		}

		static void Share(List<string> words)
		{
			if (words.Count == 0) throw new InvalidOperationException("give the image file");
			var path = Path.GetFullPath(Unquote(words[0]));
			if (!File.Exists(path)) throw new FileNotFoundException("no such file: " + path);
			var mime = words.Count > 1 ? words[1] : Path.GetExtension(path).ToLowerInvariant() switch { ".jpg" or ".jpeg" => "image/jpeg", ".gif" => "image/gif", ".bmp" => "image/bmp", ".tif" or ".tiff" => "image/tiff", _ => "image/png" };
			var uri = Android.Net.Uri.FromFile(new Java.IO.File(path));
			// The sending app's share sheet puts the stream both as EXTRA_STREAM and as the intent's clip.
			var intent = new Intent(Intent.ActionSend).SetType(mime);
			intent.PutExtra(Intent.ExtraStream, uri);
			intent.ClipData = ClipData.NewUri(AndroidHost.ContentResolver, "image", uri);
			if (AndroidHost.ResolveActivityComponent(intent) == null) throw new InvalidOperationException($"the app takes no {mime} share");
			AndroidHost.Run(() => AndroidHost.Deliver(intent));
		}

		static void Shortcut(string reference)
		{
			var shortcuts = ((Android.Content.PM.ShortcutManager)AndroidHost.GetSystemService(Context.ShortcutService)).DynamicShortcuts.ToList();
			if (reference.Length == 0)
			{
				Console.WriteLine(shortcuts.Count == 0 ? "-- the app has published no shortcuts" : string.Join("\n", shortcuts.Select((s, i) => $"-- shortcut ({i + 1}) {s.ShortLabel}")));
				return;
			}
			var shortcut = int.TryParse(reference, out var n) && n >= 1 && n <= shortcuts.Count ? shortcuts[n - 1]
				: shortcuts.FirstOrDefault(s => string.Equals(s.ShortLabel, reference, StringComparison.OrdinalIgnoreCase) || s.Id == reference)
				?? throw new InvalidOperationException($"no shortcut '{reference}'");
			AndroidHost.Run(() => AndroidHost.Deliver(new Intent(shortcut.Intent)));
		}

		/// <summary>The launcher's widget: placed on first use (the provider gets its update broadcast), shown as its views' texts and buttons, tapped by id name.</summary>
		static void Widget(string button)
		{
			var manager = Android.Appwidget.AppWidgetManager.GetInstance(AndroidHost.Application);
			var providers = AndroidHost.Manifest.Receivers.Where(r => typeof(Android.Appwidget.AppWidgetProvider).IsAssignableFrom(r.Type)).ToList();
			if (providers.Count == 0) throw new InvalidOperationException("the app has no widget");
			foreach (var provider in providers.Where(p => manager.ViewsOf(p.Type) == null))
			{
				var update = new Intent(Android.Appwidget.AppWidgetManager.ActionAppwidgetUpdate).SetComponent(new ComponentName(AndroidHost.Application, provider.Type));
				// Every provider is placed under widget id 1, where a real launcher allocates a
				// distinct id for each widget it places.
				update.PutExtra(Android.Appwidget.AppWidgetManager.ExtraAppwidgetIds, new[] { 1 });
				AndroidHost.SendBroadcast(AndroidHost.Application, update, false);
				for (var end = DateTime.UtcNow.AddSeconds(5); DateTime.UtcNow < end && manager.ViewsOf(provider.Type) == null;) Thread.Sleep(50);
			}
			foreach (var provider in providers)
			{
				var views = manager.ViewsOf(provider.Type);
				if (views == null) { Console.WriteLine($"-- widget {provider.Type.Name}: no views"); continue; }
				if (button.Length > 0)
				{
					var id = AppResources.IdOf("id", button);
					if (!views.ClickIntents.ContainsKey(id)) throw new InvalidOperationException($"the widget has no button '{button}'");
					AndroidHost.Run(() => views.Tap(id));
					continue;
				}
				Console.WriteLine($"-- widget {provider.Type.Name}");
				WidgetViews(views.Root, views);
			}
		}

		static void WidgetViews(Android.Views.View view, Android.Widget.RemoteViews views)
		{
			if (view.Visibility != Android.Views.ViewStates.Visible) return;
			var name = AppResources.NameOf(view.Id)?.name;
			if (views.ClickIntents.ContainsKey(view.Id)) Console.WriteLine($"   button {name}");
			else if (view is Android.Widget.TextView t && !string.IsNullOrWhiteSpace(t.Text)) Console.WriteLine($"   text {name} \"{t.Text}\"");
			if (view is Android.Views.ViewGroup g) for (var i = 0; i < g.ChildCount; i++) WidgetViews(g.GetChildAt(i), views);
		}
	}
}
