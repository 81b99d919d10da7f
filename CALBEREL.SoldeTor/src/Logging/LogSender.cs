using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Base;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Logging
{
	/// <summary>
	/// Packs the stored log items (and an optional message) into a zip and hands it to the platform,
	/// which mails it to support (<see cref="Messages.MESSAGE_LAUNCHEMAILLOG"/>).
	/// </summary>
	public static class LogSender
	{
		/// <summary>
		/// The stored log items, newest first.
		/// </summary>
		public static List<DataBase.Logging.Log> GetLogItemsToSend()
		{
			return DataBase.Logging.Logging.Instance.LogItems;
		}

		/// <summary>
		/// A zip with "log.txt" (one line per item) and, when a message is given, "message.txt".
		/// </summary>
		public static byte[] CompressLog(List<DataBase.Logging.Log> log, string message = null)
		{
			using (var stream = new MemoryStream())
			{
				using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
				{
					if (!string.IsNullOrEmpty(message))
					{
						WriteEntry(archive, "message.txt", message);
					}

					var text = new StringBuilder();
					foreach (var item in log ?? new List<DataBase.Logging.Log>())
					{
						text.Append(item.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(" UTC\t")
							.Append(item.Source).Append('\t')
							.Append(item.LogLevel).Append('\t')
							.AppendLine(item.Description);
					}
					WriteEntry(archive, "log.txt", text.ToString());
				}
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Sends the zip of the stored log items and the message to the platform.
		/// </summary>
		public static async Task Send(Page sender, string message = null)
		{
			try
			{
				var bytes = await Task.Run(() => CompressLog(GetLogItemsToSend(), message));
				var fileName = $"Log_{DateTime.UtcNow:yyyyMMdd_HHmmss}.zip";

				MessagingCenter.Send(sender, Messages.MESSAGE_LAUNCHEMAILLOG, Tuple.Create(bytes, fileName));
			}
			catch (Exception exception)
			{
				LogUncategorized.Instance.Write(() => "LogSender.Send: sending the log failed", exception);
			}
		}

		private static void WriteEntry(ZipArchive archive, string name, string text)
		{
			using (var writer = new StreamWriter(archive.CreateEntry(name).Open(), Encoding.UTF8))
			{
				writer.Write(text);
			}
		}
	}
}
