using System;
using System.Drawing;
using System.Windows.Forms;

namespace Snake {
	/// <summary>
	/// A host form for the control: a 240 x 240 board with Start, Pause and Resume in its menu,
	/// and the snake's length in its title.
	/// </summary>
	public class SnakeForm : Form {

		private SnakeControl snake;

		public SnakeForm() {

			snake = new SnakeControl();
			snake.Dock = DockStyle.Fill;
			snake.SnakeLengthChanged += new EventHandler(OnSnakeLengthChanged);
			snake.GameFinished += new EventHandler(OnGameFinished);
			Controls.Add(snake);

			Menu = new MainMenu(new MenuItem[] {
				new MenuItem("Start", new EventHandler(OnStart)),
				new MenuItem("Pause", new EventHandler(OnPause)),
				new MenuItem("Resume", new EventHandler(OnResume))
			});
			ClientSize = new Size(240, 240);
		}

		private void OnStart(object sender, EventArgs e) {
			snake.Start();
			snake.Focus();
		}

		private void OnPause(object sender, EventArgs e) {
			snake.Pause();
		}

		private void OnResume(object sender, EventArgs e) {
			snake.Resume();
		}

		private void OnSnakeLengthChanged(object sender, EventArgs e) {
			Text = "Length " + snake.GetLength().ToString();
		}

		private void OnGameFinished(object sender, EventArgs e) {
			Text = "Final length " + snake.GetLength().ToString();
		}

		[STAThread]
		static void Main() {
			Application.Run(new SnakeForm());
		}
	}
}
