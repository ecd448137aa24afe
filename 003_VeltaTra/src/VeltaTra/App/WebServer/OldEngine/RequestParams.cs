/*
 * Splits a request URI into the route before '?' and a dictionary of URL-decoded query values,
 * then offers typed lookups that never throw: a missing key, a failed parse or a disposed instance
 * all return the caller's default. Instances come only from Parse, because the constructor is
 * private.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy.Helpers;

namespace VeltaTra.App.WebServer.OldEngine
{
	public class RequestParams : IDisposable
	{
		public string route;
		Dictionary<string, string> paramDict = new Dictionary<string, string>();

		RequestParams(string uri)
		{
			var splited = uri.Split('?');

			route = splited[0];

			// With no '?' the dictionary stays empty, so every lookup returns its default. Text
			// after a second '?' is not parsed.
			if (splited.Length <= 1)
			{
				return;
			}

			// '+' is escaped to %2B before decoding, so it stays a literal plus instead of
			// becoming a space: 'q=a+b' yields 'a+b'.
			paramDict = new Dictionary<string, string>();

			// Pairs without '=' are dropped; values may themselves contain '='. A repeated name
			// keeps its last value.
			splited[1]
				.Split('&')
				.Select(i => i.Split(new[] {'='}, 2))
				.Where(i => i.Length > 1)
				.Select(i => new
				{
					key = i[0],
					value = HttpUtility.UrlDecode(i[1].Replace("+", "%2B"))
				})
				.ToList()
				.ForEach(i => paramDict[i.key] = i.value);
		}

		public int GetParam(string key, int defaultValue)
		{
			try
			{
				// Keys are unique, so Single either finds one pair or throws; the catch turns that
				// into the default. int.Parse also throws on '12.5' or an empty value.
				var pair = paramDict.Single(i => i.Key == key);
				return int.Parse(pair.Value);
			}
            catch
            {
				return defaultValue;
            }
		}

		public double GetParam(string key, double defaultValue)
		{
			try
			{
				var pair = paramDict.Single(i => i.Key == key);
				return double.Parse(pair.Value);
			}
			catch
			{
				return defaultValue;
			}
		}

		public string GetParam(string key, string defaultValue)
		{
			try
			{
				var pair = paramDict.Single(i => i.Key == key);
				return pair.Value;
			}
			catch
			{
				return defaultValue;
			}
		}

		public bool GetParam(string key, bool defaultValue)
		{
			try
			{
				var pair = paramDict.Single(i => i.Key == key);
				return bool.Parse(pair.Value);
			}
			catch
			{
				return defaultValue;
			}
		}

		public DateTime GetParam(string key, DateTime defaultValue)
		{
			try
			{
				var pair = paramDict.Single(i => i.Key == key);
				return DateTime.Parse(pair.Value);
			}
			catch
			{
				return defaultValue;
			}
		}

		public DateTimeOffset GetParam(string key, DateTimeOffset defaultValue)
		{
			try
			{
				var pair = paramDict.Single(i => i.Key == key);
				return DateTimeOffset.Parse(pair.Value);
			}
			catch
			{
				return defaultValue;
			}
		}

		public TimeSpan GetParam(string key, TimeSpan defaultValue)
		{
			try
			{
				var pair = paramDict.Single(i => i.Key == key);
				return TimeSpan.Parse(pair.Value);
			}
			catch
			{
				return defaultValue;
			}
		}

		public Guid GetParam(string key, Guid defaultValue)
		{
			try
			{
				var pair = paramDict.Single(i => i.Key == key);
				return Guid.Parse(pair.Value);
			}
			catch
			{
				return defaultValue;
			}
		}


		/// <summary>
		/// Hands the call on to the overload written for T.
		/// </summary>
		public T GetParam<T>(string key, T defaultValue) =>
			(T)GetType().GetMethod(nameof(GetParam), new[] { typeof(string), typeof(T) }).Invoke(this, new object[] { key, defaultValue });

		public static RequestParams Parse(string uri)
		{
			return new RequestParams(uri);
		}

		/// <summary>
		/// Afterwards paramDict is null, so Single throws and every getter falls back to its
		/// default.
		/// </summary>
		public void Dispose()
		{
			paramDict.Clear();
			paramDict = null;
			route = null;
		}
	}
}
