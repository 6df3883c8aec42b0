using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>Reports the player's news (a hero unlocked, a new rank, ...) to the server's news ticker, and
/// shows the players' news on the main menu's ticker, one article at a time.</summary>
public class NewsManager : MonoBehaviour
{
	public static NewsManager Instance;

	public TextMeshProUGUI tickerText;

	public float secondsBetweenChecks = 60f;

	public float secondsPerArticle = 5f;

	private List<News> news = new List<News>();

	private int article = -1;

	private float checkCountdown;

	private float articleCountdown;

	public class News
	{
		public string id;
		public string playername;
		public string language;
		public string[] args;
	}

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		checkCountdown -= Time.deltaTime;
		if (checkCountdown <= 0 && DataManager.Instance.onlineClient.Authenticated())
		{
			checkCountdown = secondsBetweenChecks;
			news.Clear();
			DataManager.Instance.onlineClient.CheckForNews(news, OurLog.LogWarning);
		}
		articleCountdown -= Time.deltaTime;
		if (articleCountdown <= 0 && news.Count > 0)
		{
			articleCountdown = secondsPerArticle;
			article = (article + 1) % news.Count;
			tickerText.text = ArticleText(news[article]);
		}
	}

	// NEWS_<ID> with the player's name for %NAME% and, for %VAL, the item's or hero's name or the first argument.
	private string ArticleText(News shown)
	{
		string value = shown.args[0];
		if (shown.id.EndsWith("_item"))
		{
			value = DataManager.Instance.items.ItemNameFromComponents(shown.args);
		}
		else if (shown.id == "hero_unlock")
		{
			value = DataManager.Instance.heroes.HeroNameFromID(value);
		}
		return Localisation.LocString("NEWS_" + shown.id.ToUpper()).Replace("%NAME%", shown.playername).Replace("%VAL", value);
	}

	public void ReportNewsToServer(string id, params string[] args)
	{
		DataManager.Instance.onlineClient.ReportNewsToServer(id, args, OurLog.LogWarning);
	}
}
