/*
 * Loads a page of activity feed items from the server's feed list endpoint and turns each JSON
 * item into a Feed. A successful first page is also written to a cache file in the background.
 * When the request yields nothing, the first page is read back from that file instead. MineOnly
 * shapes both the request and the cache file name when no model is given.
 */
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.Net.Core;
using Ixnovik.Core.Background;
using Cirrious.MvvmCross.Plugins.File;
using Newtonsoft.Json.Linq;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Collections;
using System.Threading.Tasks;

namespace Ixnovik.Core
{
	class FeedService
	{
		public bool MineOnly { get; set; }
		/// <summary>
		/// True when the last LoadData got data from the server, false when it fell back to the
		/// cache. It is left unchanged if an exception is thrown first.
		/// </summary>
		public bool FetchSuccess { get; private set; }

		internal FeedService() { }

		public ICollection<Feed> LoadData(BaseModel model, Paginator<Feed> paginator)
		{
			ICollection<Feed> feeds = null;
			try
			{
				JToken json = FetchData(model, paginator);
				if (json != null)
				{
					JArray newFeeds = json.ToObject<JArray>();
					FetchSuccess = true;
					feeds = ParseFeeds(newFeeds);
					// Only page 0 is cached, so each cache file holds the newest items for its
					// model.
					if (paginator.Page == 0) SaveFetchedData(model, newFeeds);
				}
				else
				{
					FetchSuccess = false;
					JArray newFeeds = LoadFeedFromFile(model, paginator);
					// Later pages have no cache, so they come back as an empty list when the
					// server gives nothing.
					feeds = (newFeeds != null) ? ParseFeeds(newFeeds) : new List<Feed>();
				}
			}
			catch (Exception e)
			{
				// An exception here leaves feeds null, so callers get null rather than an empty
				// list.
				Mvx.Error("Something went wrong when trying to fetch feeds", e);
			}
			return feeds;
		}


		#region Background

		static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(15);


		JToken FetchData(BaseModel model, Paginator<Feed> paginator)
		{
			try
			{
				List<string> getParams = GetRequestParameters(model, paginator);
				string requestUrl = RestApi.GetRequestUrl("/feed/list/", getParams);
				string data = MakeRequest(requestUrl).GetStringResponse();
				if (string.IsNullOrEmpty(data))
					return null;
				
				return JToken.Parse(data);
			}
			catch (Exception e)
			{
				Mvx.Warning("Could not fetch feed data: " + e.Message);
				return null;
			}
		}


		IHttpWebRequest MakeRequest(string requestUrl)
		{
			IHttpWebRequest request = Mvx.Resolve<IHttpWebRequest> ();
			request.SetAddress(requestUrl);
			request.Method = "GET";
			request.Accept = "application/json";
			return request;
		}
		
		List<string> GetRequestParameters(BaseModel model, Paginator<Feed> paginator)
		{
			// The offset counts items, not pages: 20 items per page on page 2 gives offset=40.
			List<string> pars = new List<string> {
				"ratio=96x96",
				"limit=" + paginator.ItemsPerPage.ToString(),
				"offset=" + (paginator.ItemsPerPage * paginator.Page).ToString()
			};
				
			if (model != null)
			{
				if (model is Company)
				{
					pars.Add("label=C");
					pars.Add("content_id=" + (model.GlobalId).ToString());
				}
				else if (model is Opportunity)
				{
				}
			}
			else
			{
				// self_only is sent only when no model is given. A Company model filters by label
				// and global id, while an Opportunity adds no filter.
				if (MineOnly)
					pars.Add("self_only=1");
			}
			return pars;
		}
			
		ICollection<Feed> ParseFeeds(JArray json)
		{
			var feeds = new List<Feed>();
			foreach (var item in json)
			{
				var feed = new Feed();
				feed.Timestamp = ParseFeedTime(item);
				feed.Rendered = item.Value<string>("rendered");
				feed.ImageUrl = item.Value<string>("user_picture");
				feed.IsPrivate = item.Value<bool>("is_private");
				feeds.Add(feed);
			}
			return feeds;
		}

		string ParseFeedTime(JToken item)
		{
			try
			{
				// feed_time is converted to local time. A missing or unreadable value yields '-',
				// so one bad item does not drop the whole list.
				DateTime feedTime = TimeZoneInfo.ConvertTime(item["feed_time"].ToObject<DateTime>(), TimeZoneInfo.Local);
				return feedTime.ToString("dd/MM/yyyy HH:mm");
			}
			catch (Exception e)
			{
				Mvx.Error("Could not parse feed item time: " + e.ToString());
				return "-";
			}
		}

		#endregion

		#region Cache

		void SaveFetchedData(BaseModel model, JArray feeds)
		{
			// Runs without being awaited, so LoadData returns before the file is written.
			Task.Run(() =>
			{
				if (feeds == null) 
					return;

				IMvxFileStore fileStore = Mvx.Resolve<IMvxFileStore>();
				string fullPath = fileStore.PathCombine("cache", GetFileName(model));
				fileStore.EnsureFolderExists("cache");
				fileStore.WriteFile(fullPath, feeds.ToString());
			});
		}


		JArray LoadFeedFromFile(BaseModel model, Paginator<Feed> paginator)
		{
			if (paginator.Page == 0)
			{
				IMvxFileStore fileStore = Mvx.Resolve<IMvxFileStore>();
				string fullPath = fileStore.PathCombine("cache", GetFileName(model));

				if (fileStore.Exists(fullPath))
				{
					string rawJson;
					fileStore.TryReadTextFile(fullPath, out rawJson);
					return JArray.Parse(rawJson).ToObject<JArray>();
				}
				Mvx.Warning("FeedViewModel.LoadFeedFromFile: feed file {0} not found", fullPath);
			}
			return null;
		}

		string GetFileName(BaseModel model)
		{
			// There is one cache file per model type and id; for example, a Company with GlobalId
			// 12 uses feeds-Company-12.json.
			if (model != null)
				return string.Format("feeds-{0}-{1}.json", model.GetType().Name, model.GlobalId);
			if (MineOnly)
				return "my-feeds.json";
			return "feeds.json";
		}

		#endregion
	}
}
