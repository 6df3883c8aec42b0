/// <summary>Reports the player's news (a hero unlocked, a new rank, ...) to the server's news ticker.</summary>
public class NewsManager
{
	public static NewsManager Instance = new NewsManager();

	public class News
	{
		public string id;
		public string playername;
		public string language;
		public string[] args;
	}

	public void ReportNewsToServer(string id, params string[] args)
	{
		DataManager.Instance.onlineClient.ReportNewsToServer(id, args, OurLog.LogWarning);
	}
}
