using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Snake {
	public class SnakeControl : Control {

		#region PlaySound

		[DllImport("CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true)]
		private static extern int PlaySound(string szSound, IntPtr hMod, int flags);

		private enum Flags : int {
			SND_SYNC           = 0x0000,  /* play synchronously (default) */
			SND_ASYNC          = 0x0001,  /* play asynchronously */
			SND_NODEFAULT      = 0x0002,  /* silence (!default) if sound not found */
			SND_MEMORY         = 0x0004,  /* pszSound points to a memory file */
			SND_LOOP           = 0x0008,  /* loop the sound until next sndPlaySound */
			SND_NOSTOP         = 0x0010,  /* don't stop any currently playing sound */
			SND_NOWAIT         = 0x00002000, /* don't wait if the driver is busy */
			SND_ALIAS          = 0x00010000, /* name is a registry alias */
			SND_ALIAS_ID       = 0x00110000, /* alias is a predefined ID */
			SND_FILENAME       = 0x00020000, /* name is file name */
			SND_RESOURCE       = 0x00040004, /* name is resource name or atom */
		}
		#endregion PlaySound
		
		private Timer gameTimer;

		protected ArrayList snakePoints;
		
		private int x, y;
		private Keys keyDirection, snakeDirection;

		private Point snackPosition;
		
		#region gameProperty

		private int blockSize = 4;
		
		private int initialSize = 5;
		
		private bool gameSession = false;

		private string snackSound = @"\Windows\MenuSel.wav";

		private string levelSound = @"\Windows\HWandSW.wav";

		#endregion gameProperty

		#region defaultColors

		private Color snakeBodyColor = Color.SaddleBrown;
		
		private Color snakeHeadColor = Color.Red;
		
		private Color snackColor = Color.Orange;

		#endregion defaultColors
	
		#region Constructors
		
		public SnakeControl() {
	
			gameTimer = new Timer();
			gameTimer.Tick += new EventHandler(OnTick);

			DesignView();
		}
		#endregion Constructors
	
		#region Game Functions
		
		/// <summary>
		/// The snake starts at two blocks in from the top left. It grows rightward for initialSize
		/// cells, so with a block size of 4 it occupies x = 12 to 28 at y = 8, and the last cell is
		/// the head.
		/// </summary>
		public void Start() {
			
			//set the starting points
			x = blockSize * 2;
			y = blockSize * 2;

			//snake will be initialy point to right
			keyDirection = Keys.Right;
			snakeDirection = Keys.Right;
			
			//reset snake points, if any exists
			if(snakePoints != null) snakePoints.Clear();
			snakePoints = new ArrayList(initialSize);
						
			Graphics gx = CreateGraphics();
			gx.Clear(Color.White);

            SolidBrush bodyBrush = new SolidBrush(snakeBodyColor);
			SolidBrush headBrush = new SolidBrush(snakeHeadColor);
			
			for(int cX = 0; cX < initialSize; cX++) {
				x += blockSize;
				snakePoints.Add(new Point(x, y));

				if(cX == initialSize - 1) gx.FillRectangle(headBrush, x, y, blockSize, blockSize);
				else gx.FillRectangle(bodyBrush, x, y, blockSize, blockSize);
			}

			// The snack is reset to Point.Empty, which OnPaint treats as no snack. A snack can
			// never actually sit at 0,0, because CreateSnack never picks row or column 0.
			snackPosition = Point.Empty;
			//Create random snack
			CreateSnack(gx);

			headBrush.Dispose();
			bodyBrush.Dispose();
			gx.Dispose();

			gameSession = true;
			gameTimer.Interval = 100;
			gameTimer.Enabled = true;
		}
		#endregion Game Functions

		#region Event Handler Methods

		/// <summary>
		/// Keys 2, 4, 6 and 8 are mapped to Up, Left, Right and Down. The cases for keys 3, 5 and 7
		/// do nothing.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			
			switch(e.KeyData) {
				case Keys.Left:
				case Keys.D4:
					keyDirection = Keys.Left;
					break;

				case Keys.Right:
				case Keys.D6:
					keyDirection = Keys.Right;
					break;
			
				case Keys.Up:
				case Keys.D2:
					keyDirection = Keys.Up;
					break;

				case Keys.Down:
				case Keys.D8:
					keyDirection = Keys.Down;
					break;

				case Keys.D3:
					break;

				case Keys.D5:
					break;

				case Keys.D7:
					break;

			}
		}

		protected override bool IsInputKey(Keys keyData) {
			switch(keyData) {
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnPaint(PaintEventArgs e) {
			// Draws with CreateGraphics rather than the Graphics passed in the paint arguments,
			// and clears to White, as Start and tail erasing do.
			Graphics gx = CreateGraphics();
			gx.Clear(Color.White);

			SolidBrush bodyBrush = new SolidBrush(snakeBodyColor);
			SolidBrush headBrush = new SolidBrush(snakeHeadColor);
			
			if(!snackPosition.IsEmpty) {
				SolidBrush snackBrush = new SolidBrush(snackColor);
				gx.FillRectangle(snackBrush, snackPosition.X, snackPosition.Y, blockSize, blockSize);
				snackBrush.Dispose();
			}
			
			if(snakePoints != null) {
				for(int cX = 0; cX < snakePoints.Count; cX++) {
					Point point = (Point)snakePoints[cX];
					if(cX == snakePoints.Count - 1) gx.FillRectangle(headBrush, point.X, point.Y, blockSize, blockSize);
					else gx.FillRectangle(bodyBrush, point.X, point.Y, blockSize, blockSize);
				}
			}


			bodyBrush.Dispose();
			headBrush.Dispose();
			gx.Dispose();
		}
		#endregion Event Handler Methods

		#region ClassMethods

		private void CreateSnack(Graphics gx) {
		
			Random r = new Random();
			// Random.Next excludes its upper bound, so cells are picked from 1 to the cell count
			// minus 2, keeping snacks off the outer edge. On a 240-pixel-wide control with 4-pixel
			// blocks, that gives columns 1 to 58, or x from 4 to 232.
			int _x = r.Next(1, ClientRectangle.Width/blockSize - 1);
			int _y = r.Next(1, ClientRectangle.Height/blockSize - 1);
			
			_x *= blockSize;
			_y *= blockSize;
			
			//Dont spawn a snack on the snake
			while(snakePoints.Contains(new Point(_x, _y))) {
				
				_x = r.Next(1, ClientRectangle.Width/blockSize - 1);
				_y = r.Next(1, ClientRectangle.Height/blockSize - 1);
				_x *= blockSize;
				_y *= blockSize;

			}

			snackPosition.X = _x;
			snackPosition.Y = _y;
			
			SolidBrush brush = new SolidBrush(snackColor);
			gx.FillRectangle(brush, _x, _y, blockSize, blockSize);
			brush.Dispose();
		}
		
		private void OnTick(object sender, EventArgs e) {
			
			// A requested direction is accepted only if it is not the exact reverse of the current
			// one, so the snake cannot turn back into its own neck. Keys pressed between ticks
			// overwrite each other, and only the last one counts.
			switch(keyDirection) {
				case Keys.Left:
					if(snakeDirection != Keys.Right)
						snakeDirection = keyDirection;
					break;
				case Keys.Right:
					if(snakeDirection != Keys.Left)
						snakeDirection = keyDirection;
					break;
				case Keys.Up:
					if(snakeDirection != Keys.Down)
						snakeDirection = keyDirection;
					break;
				case Keys.Down:
					if(snakeDirection != Keys.Up)
						snakeDirection = keyDirection;
					break;
			}
			//Move the snake's head on it's direction
			switch(snakeDirection) {
				case Keys.Left:
					x -= blockSize;
					break;
				case Keys.Right:
					x += blockSize;
					break;
				case Keys.Up:
					y -= blockSize;
					break;
				case Keys.Down:
					y += blockSize;
					break;
			}

			//Check if snake has hit itself or a wall, and see if it's dead
			if(CheckForDeath()) return;
			
			//Get the drawing Objects
			Graphics gx = CreateGraphics();
			SolidBrush bodyBrush = new SolidBrush(snakeBodyColor);
			SolidBrush headBrush = new SolidBrush(snakeHeadColor);

			// The previous head is repainted in body color before the new head is added, so only
			// the last list entry ever shows in head color.
			Point oldPoint = (Point)snakePoints[snakePoints.Count-1];
			gx.FillRectangle(bodyBrush, oldPoint.X, oldPoint.Y, blockSize, blockSize);			

			Point currentPoint = new Point(x, y);
			gx.FillRectangle(headBrush, x, y, blockSize, blockSize);

			//Add the snake Head
			snakePoints.Add(currentPoint);

			// Eating skips the tail removal in the else branch, so the snake grows by one cell on
			// each snack.
			if(currentPoint == snackPosition) {
				
				//Play a nice sound, if the snake hits the snack
				PlaySound(snackSound, IntPtr.Zero, (int)(Flags.SND_ASYNC | Flags.SND_FILENAME));

				if(SnakeLengthChanged != null) 
					SnakeLengthChanged(this, EventArgs.Empty);

				//Check if the snake's length is 3 times ahead 
				//and also check for the interval to become less
				if((snakePoints.Count > 1) && (snakePoints.Count%3 == 0)
					&& (gameTimer.Interval > 25)) {
					
					//Play a nice sound when the level goes up
					PlaySound(levelSound, IntPtr.Zero, (int)(Flags.SND_ASYNC | Flags.SND_FILENAME));
					
					//Increase the snake's speed
					gameTimer.Interval -= 10;
				}

				//Create a new snack
				CreateSnack(gx);
			}
			else {
				//Erase the last point
				SolidBrush clearBrush = new SolidBrush(Color.White);

				// The tail cell is erased only if the new head did not land on it; when the head
				// moved onto the old tail cell, clearing it would wipe the head just drawn.
				Point erasePoint  = (Point)snakePoints[0];
				if(currentPoint != erasePoint)
					gx.FillRectangle(clearBrush, erasePoint.X, erasePoint.Y, blockSize, blockSize);

				snakePoints.RemoveAt(0);
				clearBrush.Dispose();
			}
			
			//Dispose Objects
			headBrush.Dispose();
			bodyBrush.Dispose();
			gx.Dispose();
		}
		
		private bool CheckForDeath() {
			//Check if the snake has hit itself!
			bool wasDeath = false;
        
			// Compares the new position in x and y with every body cell but the tail, which moves
			// away on this tick, and the previous head, which the new position never equals.
			for(int cX = 1; cX < snakePoints.Count - 1; cX++) {
				Point pointA = (Point)snakePoints[cX];
				Point pointB = new Point(x, y);
				if(pointA == pointB)
				{
					DoDead();
					wasDeath = true;
				}
			}
        
			//Check if the snake has hit the right wall or left
			if(x + blockSize > ClientRectangle.Width) {
				DoDead();
				wasDeath = true;
			}
			// The four wall checks all run on the same tick. Several can be true at once, and each
			// true one calls DoDead again.
			if(x < 0) {
				DoDead();
				wasDeath = true;
			}

			//Check the top and bottom wall
			if(y < 0) {
				DoDead();
				wasDeath = true;
			}
			if(y + blockSize > ClientRectangle.Height) {
				DoDead();
				wasDeath = true;
			}
		
			return wasDeath;
		}
		
		/// <summary>
		/// Stops the timer before showing the blocking message box, so no further ticks run while
		/// the dialog is open.
		/// </summary>
		private void DoDead() {
			gameTimer.Enabled = false;
			gameSession = false;
			
			MessageBox.Show("Your snake was " + 
				snakePoints.Count.ToString() + " long", "Snake Death", MessageBoxButtons.OK,
				MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

			//Fire the event
			if(GameFinished != null) 
				GameFinished(this, EventArgs.Empty);
		}

		/// <summary>
		/// Pause and Resume do nothing unless a game is running, so Resume cannot restart the timer
		/// after a death.
		/// </summary>
		public void Pause() {
			if(gameSession)
				gameTimer.Enabled = false;
		}

		public void Resume() {
			if(gameSession)
				gameTimer.Enabled = true;
		}
		#endregion ClassMethods

		#region ClassProperty
		
		#region gameVariables
		
		public int BlockSize {
			
			get { return blockSize; }
			// Changing the block size while a game is running leaves the stored points and x, y on
			// the old grid.
			set {
				blockSize = value;
				DesignView();
				Invalidate();
			}
		}

		//This integer is only up for GetLength.
		//Outside world is not able to change it
		public int GetLength() {

			// Throws if Start has never been called, because snakePoints is still null.
			return snakePoints.Count;
		}
		#endregion gameVariables
		
		#region Snake Colors

		public Color Head {
			
			get { return snakeHeadColor; }
			set {
				snakeHeadColor = value;
				Invalidate();
			}
		}

		public Color Body {
			
			get { return snakeBodyColor; }
			set {
				snakeBodyColor = value;
				Invalidate();
			}
		}
		
		#endregion SnakeColors

		#region SnakeEvent

		public event EventHandler SnakeLengthChanged;

		public event EventHandler GameFinished;

		#endregion SnakeEvent

		#endregion ClassProperty
		
		#region DesignTime
		private void DesignView() {
		}
		#endregion DesignTime
	}	
}
