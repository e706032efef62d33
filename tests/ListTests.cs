/*
 * Checks the player and hosted-game lists. It covers how fillList parses the lobby's @name:ip:port
 * answer and counts down players who stop appearing, and how hosted games expire on a timer of
 * their own.
 */
using System.Threading;
using Xunit;

namespace DrasaNia.Tests
{
    public class ListTests
    {
        [Fact]
        public void FillList_adds_players_once_and_drops_those_missing_from_five_updates()
        {
            drasaNiaClientList list = new drasaNiaClientList();
            // A leading space and a trailing CRLF are tolerated, and a second identical answer
            // adds no duplicates.
            list.fillList(" @alice:10.1.0.2:8054@bob:10.1.0.3:8055\r\n");
            list.fillList("@alice:10.1.0.2:8054@bob:10.1.0.3:8055");
            Assert.Equal(2, list.Count);
            drasaNiaClient bob = (drasaNiaClient)list[1];
            Assert.Equal("bob", bob.myName);
            Assert.Equal("10.1.0.3:8055", bob.myIPEndPoint.ToString());
            // Bob survives four updates that omit him and is dropped on the fifth, while alice,
            // seen every time, still has keep-alive 5.
            for (int i = 0; i < 4; i++)
            {
                list.fillList("@alice:10.1.0.2:8054");
                Assert.Equal(2, list.Count);
            }
            list.fillList("@alice:10.1.0.2:8054");
            Assert.Single(list);
            Assert.Equal(5, ((drasaNiaClient)list[0]).myKeepAlive);
        }

        [Fact]
        public void FillList_ignores_an_empty_answer_and_stops_at_a_malformed_entry()
        {
            drasaNiaClientList list = new drasaNiaClientList();
            list.fillList("");
            Assert.Empty(list);
            // Parsing stops at the malformed entry, so carol, who comes after it, is never added.
            list.fillList("@alice:10.1.0.2:8054@broken@carol:10.1.0.4:8054");
            Assert.Single(list);
            ((drasaNiaClient)list[0]).isActive = true;
            Assert.Equal(1, list.getActiveUsers());
        }

        [Fact]
        public void Hosted_games_are_added_once_record_their_users_and_are_dropped_when_expired()
        {
            drasaNiaServerList games = new drasaNiaServerList();
            Assert.True(games.addServer("alice"));
            Assert.False(games.addServer("alice"));
            Assert.True(games.serverExists("alice"));
            drasaNiaServer game = games.getServer("alice");
            Assert.Equal(12, game.myKeepAliveDefault);
            game.addUser("bob");
            game.addUser("bob");
            Assert.Equal(new object[] { "bob" }, game.myUsers.ToArray());
            // The keep-alive counts down on its own timer: after 2.2 s it is below 12, and reset
            // puts it back to 12.
            Thread.Sleep(2200);
            Assert.True(game.myKeepAliveCurrent < 12);
            game.reset();
            Assert.Equal(12, game.myKeepAliveCurrent);
            // A negative keep-alive makes the list drop the game within the next 2.2 s.
            game.myKeepAliveCurrent = -1;
            Thread.Sleep(2200);
            Assert.Null(games.getServer("alice"));
            Assert.True(games.addServer("carol"));
            games.removeServer("carol");
            Assert.Empty(games);
        }
    }
}
