/*
 * Exercises the snake control through a subclass that exposes its point list and key handler,
 * hosting it in a shown form so its game timer can run. Each test calls Start, then drives the
 * game by pumping messages with PumpUntil, which Step, Die and Eat build on. Step waits for the
 * head to move. Die closes the death form from a second timer and waits for GameFinished. Eat
 * steers along the snack row until the length changes. Fields private to the control are read by
 * reflection.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Snake {
	public class SnakeControlTests : IDisposable {

		private class TestSnake : SnakeControl {
			public ArrayList Points { get { return snakePoints; } }
			/// <summary>
			/// Calls the key handler directly, so presses take effect without keyboard focus.
			/// </summary>
			public void Press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
		}

		private Form form = new Form();
		private TestSnake snake = new TestSnake();
		private int finished;
		private bool deathBox;

		// Hosts the control in a shown form and starts a game; no snack can lie on row y = 8
		// when the height is 12.
		private void Start(int width, int height) {
			snake.Size = new Size(width, height);
			form.ClientSize = new Size(width + 20, height + 20);
			form.Controls.Add(snake);
			snake.GameFinished += delegate { finished++; };
			form.Show();
			Application.DoEvents();
			snake.Start();
		}

		private Point Head() {
			// The point list runs tail first, so its last entry is the head.
			return (Point)snake.Points[snake.Points.Count - 1];
		}

		private object Private(string name) {
			// The field is looked up on SnakeControl, not TestSnake, because GetField does not
			// return private fields declared on a base type.
			return typeof(SnakeControl).GetField(name, System.Reflection.BindingFlags.NonPublic
				| System.Reflection.BindingFlags.Instance).GetValue(snake);
		}

		private void PumpUntil(Func<bool> done, double seconds) {
			DateTime end = DateTime.Now.AddSeconds(seconds);
			// A Windows Forms timer fires only while messages are pumped, so the wait calls
			// DoEvents. The deadline ends the wait even when the condition never holds.
			while(!done() && DateTime.Now < end) {
				Application.DoEvents();
				System.Threading.Thread.Sleep(5);
			}
		}

		private Point Step() {
			Point head = Head();
			// Point compares by value, so this waits for one tick. After three seconds without
			// movement it returns the unchanged head.
			PumpUntil(() => Head() != head, 3);
			return Head();
		}

		private void Die() {
			// Polling every 50 ms, this timer finds the form titled Snake Death, records that it
			// appeared and closes it.
			Timer closer = new Timer();
			closer.Interval = 50;
			closer.Tick += delegate {
				foreach(Form open in Application.OpenForms) {
					if(open.Text == "Snake Death") {
						deathBox = true;
						open.Close();
						break;
					}
				}
			};
			closer.Start();
			PumpUntil(() => finished > 0, 5);
			closer.Dispose();
		}

		// On a 40 x 12 control every snack lies on row y = 4, which this loop runs along:
		// right to x = 36, up, left along y = 4 to x = 0, up, right along y = 0, down again.
		private void Eat() {
			int length = snake.GetLength();
			// The 40-tick cap ends the walk if no snack is reached.
			for(int tick = 0; tick < 40 && snake.GetLength() == length; tick++) {
				Point head = Head();
				if(head.Y == 4) snake.Press(head.X > 0 ? Keys.Left : Keys.Up);
				else if(head.Y == 0) snake.Press(head.X < 36 ? Keys.Right : Keys.Down);
				else snake.Press(head.X < 36 ? Keys.Right : Keys.Up);
				Step();
			}
		}

		// The game timer outlives the form; a running game is paused so it ticks no more.
		public void Dispose() {
			snake.Pause();
			form.Dispose();
		}

		[Fact]
		public void StartLaysFiveCellsWithTheHeadLast() {
			Start(40, 12);
			Assert.Equal(5, snake.GetLength());
			for(int cX = 0; cX < 5; cX++)
				Assert.Equal(new Point(12 + 4 * cX, 8), (Point)snake.Points[cX]);
		}

		[Fact]
		public void EachTickMovesTheHeadOneBlockAndDropsTheTail() {
			Start(40, 12);
			Assert.Equal(new Point(32, 8), Step());
			Assert.Equal(new Point(16, 8), (Point)snake.Points[0]);
			Assert.Equal(5, snake.GetLength());
		}

		[Fact]
		public void DigitKeysSteerAndAReversalIsRefused() {
			Start(40, 16);
			snake.Press(Keys.D8);
			Assert.Equal(new Point(28, 12), Step());
			snake.Press(Keys.D4);
			Assert.Equal(new Point(24, 12), Step());
			// D6 would reverse the leftward move, so it is ignored and the head goes on from 24 to
			// 20.
			snake.Press(Keys.D6);
			Assert.Equal(new Point(20, 12), Step());
			snake.Press(Keys.D2);
			Assert.Equal(new Point(20, 8), Step());
		}

		[Fact]
		public void ArrowKeysAreNotTakenAsDialogKeys() {
			Start(40, 12);
			foreach(Keys key in new Keys[] { Keys.Left, Keys.Right, Keys.Up, Keys.Down }) {
				// 0x0100 is WM_KEYDOWN. A false result means preprocessing does not consume the
				// arrow, leaving it for the control's own key handling.
				Message msg = Message.Create(snake.Handle, 0x0100, (IntPtr)(int)key, IntPtr.Zero);
				Assert.False(snake.PreProcessMessage(ref msg));
			}
		}

		[Fact]
		public void HittingAWallEndsTheGameForGood() {
			Start(40, 12);
			Die();
			Assert.True(deathBox);
			Assert.Equal(1, finished);
			Assert.Equal(5, snake.GetLength());
			// After death the timer stays stopped, and Resume neither moves the head nor raises
			// GameFinished again.
			Assert.False(((Timer)Private("gameTimer")).Enabled);
			Point head = Head();
			snake.Resume();
			// Waits the full half second, about five ticks at the 100 ms interval.
			PumpUntil(() => false, 0.5);
			Assert.Equal(head, Head());
			Assert.Equal(1, finished);
		}

		[Fact]
		public void RunningIntoItselfKillsTheSnake() {
			Start(40, 16);
			snake.Press(Keys.Down);
			Step();
			snake.Press(Keys.Left);
			Step();
			snake.Press(Keys.Up);
			Die();
			Assert.Equal(1, finished);
			Assert.Equal(new Point(24, 12), Head());
		}

		[Fact]
		public void ARepaintClearsToTheWhiteThatTailErasingUses() {
			Start(40, 12);
			snake.Refresh();
			Bitmap screen = new Bitmap(1, 1);
			using(Graphics gx = Graphics.FromImage(screen))
				gx.CopyFromScreen(snake.PointToScreen(new Point(0, 0)), Point.Empty, screen.Size);
			// Only the top-left pixel is compared.
			Assert.Equal(Color.White.ToArgb(), screen.GetPixel(0, 0).ToArgb());
		}

		[Fact]
		public void PauseHoldsTheSnakeAndResumeMovesItAgain() {
			Start(40, 12);
			snake.Pause();
			PumpUntil(() => false, 0.5);
			Assert.Equal(new Point(28, 8), Head());
			snake.Resume();
			Assert.Equal(new Point(32, 8), Step());
		}

		[Fact]
		public void EatingASnackGrowsTheSnakeAndLaysANewOne() {
			Start(40, 12);
			int changes = 0;
			snake.SnakeLengthChanged += delegate { changes++; };
			Point snack = (Point)Private("snackPosition");
			Eat();
			Assert.Equal(snack, Head());
			Assert.Equal(6, snake.GetLength());
			Assert.Equal(1, changes);
			// The newly laid snack must not lie on any snake cell.
			Assert.DoesNotContain(Private("snackPosition"), snake.Points.ToArray());
		}

		[Fact]
		public void EverySnakeLengthDivisibleByThreeSpeedsTheGameUp() {
			Start(40, 12);
			Timer gameTimer = (Timer)Private("gameTimer");
			Assert.Equal(100, gameTimer.Interval);
			Eat();
			// Reaching length 6 cuts the interval from 100 to 90 ms. Length 7 leaves it unchanged.
			Assert.Equal(90, gameTimer.Interval);
			Eat();
			Assert.Equal(7, snake.GetLength());
			Assert.Equal(90, gameTimer.Interval);
		}
	}
}
