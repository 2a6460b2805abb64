/*
 * Checks that posted messages reach the worker in order, that Send returns what the worker passes
 * to Reply, and that after Quit the worker's loop ends so Join returns.
 */
using System.Collections.Generic;
using PictureSetViewLite;
using Xunit;

public class ActorTests
{
	[Fact]
	public void SendGetsTheReply_PostsRunInOrder_QuitEndsTheWorker()
	{
		List<object> seen = new List<object>();
		Actor actor = new Actor(arg =>
		{
			Actor a = (Actor)arg;
			object msg;
			while ((msg = a.Receive()) != null)
			{
				if (msg is string s && s == "count")
				{
					a.Reply(seen.Count);
				}
				else
				{
					seen.Add(msg);
				}
			}
		});
		actor.Post(1);
		actor.Post(2);
		actor.Post(3);
		Assert.Equal(3, actor.Send("count"));
		Assert.Equal(new object[] { 1, 2, 3 }, seen);
		actor.Quit();
		actor.Join();
	}
}
