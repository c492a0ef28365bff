using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fenvitro.Briverel;
using Fenvitro.Briverel.Models;
using System.Windows.Media;
using System.Resources;
using Fenvitro.Briverel.Properties;
using System.Numerics;
using System.ComponentModel;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Numerics
{
    internal sealed partial class AbxWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Cached config pair and the hidden X; activeConfig always refers to either
        /// selectedConfigA or selectedConfigB, and X is judged by reference equality against
        /// selectedConfigA.
        /// </summary>
        Configs configs;
		Random rand = new Random();
		Config selectedConfigA;
		Config selectedConfigB;
		Config activeConfig;
		int _win = 0;
		int _tries = 0;
		string _confidence;
        string _msgText;
        Brush _msgBrush;
        bool _isEnabled;
        Visibility _visibility;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The score and message go through SetProperty too, so the window shows each change.
        /// </summary>
        public int win { get { return _win; } set { SetProperty(ref _win, value, "win"); } }
        public int tries { get { return _tries; } set { SetProperty(ref _tries, value, "tries"); } }
        public string confidence { get { return _confidence; } set { SetProperty(ref _confidence, value, "confidence"); } }
        public string msgText { get { return _msgText; } set { SetProperty(ref _msgText, value, "msgText"); } }
        public Brush msgBrush { get { return _msgBrush; } set { SetProperty(ref _msgBrush, value, "msgBrush"); } }

        public bool isEnabled
        {
            get { return _isEnabled; }
            set
            {
                SetProperty(ref _isEnabled, value, "isEnabled");
            }
        }

        public Visibility visibility
        {
            get { return _visibility; }
            set
            {
                SetProperty(ref _visibility, value, "visibility");
            }
        }

        public AbxWindow()
        {
			// Set before InitializeComponent so that bindings created there read these values on
			// first load.
			if (getMode() == 2)
			{
				isEnabled = true;
				visibility = Visibility.Collapsed;
			}
			else
			{
				isEnabled = false;
				visibility = Visibility.Visible;
			}

            InitializeComponent();

            // Retrieve the Configs ObjectDataProvider from the static resources
            configs = (Configs)this.FindResource("Configs");

            // Preselect the first two configurations where they exist
            if (configs.Count >= 1)
				configComboA.SelectedIndex = 0;
            // With a single config, B stays unselected, and the check below then keeps the play
            // panel disabled.
            if (configs.Count >= 2)
				configComboB.SelectedIndex = 1;

            // If there are a valid A and B configuration, enable the comparison controls,
			// otherwise keep them disabled
            if (configComboA.SelectedItem != null && configComboB.SelectedItem != null)
                playPanel.IsEnabled = true;
            else
                playPanel.IsEnabled = false;

			// Update the buttons
			drawX();

			// Initialize the messages for the first time
			initMessage();
		}

		private void ButtonPlayA_Click(object sender, RoutedEventArgs e)
		{
			selectedConfigA.Apply();
		}

		private void ButtonPlayB_Click(object sender, RoutedEventArgs e)
		{
			selectedConfigB.Apply();
		}

		private void ButtonPlayX_Click(object sender, RoutedEventArgs e)
		{
			// X replays whichever of A or B was drawn last, without telling the user which.
			if (activeConfig == selectedConfigA)
				selectedConfigA.Apply();
			else
				selectedConfigB.Apply();
		}

		/// <summary>
		/// The guess is scored against the X of the round that just ended, so this check must come
		/// before a new X is drawn.
		/// </summary>
		private void ButtonXisA_Click(object sender, RoutedEventArgs e)
		{
			// Count the answer if X was A
			if (activeConfig == selectedConfigA)
				win++;

			// Randomly select from config A or B
			if (rand.Next(2) > 0)
			{
				activeConfig = selectedConfigA;
			}
			else
			{
				activeConfig = selectedConfigB;
			}

			// Apply the randomly picked A or B configuration
			activeConfig.Apply();

            // Start next round
            tries++;
			// Scaled to a percentage, so every threshold below (50, 70, 90, 99) is in percent.
			var chance = testConfidence(win, tries) * 100.0;
            confidence = String.Format("{0:0.###}%\n\n{1}", chance,
                   (chance >= 90) ? "You're not\njust lucky." : ((chance >= 70) ? "Not bad." : "You were\nlucky."));

			// Update numbers
			if (tries == 0)
			{
				msgText = "Tested X is: ------";
				msgBrush = System.Windows.Media.Brushes.Black;
			}
			else if (tries == 1 && win == 1)
			{
				msgText = "You got it right.\n\nCan you do it again?";
                msgBrush = System.Windows.Media.Brushes.Blue;
            }
            else if (tries == 2)
            {
                msgText = "The second time\nis not a charm.";
                msgBrush = System.Windows.Media.Brushes.Blue;
            }
			else if (tries == 3)
			{
				msgText = "Are you guessing?";
				msgBrush = System.Windows.Media.Brushes.Orange;
			}
			else if (chance < 50)
			{
				msgText = "Right back to guessing.";
				msgBrush = System.Windows.Media.Brushes.Orange;
			}
			else if (tries > 3 && chance >= 50)
			{
                if (chance > 99) msgText = "You found something!"; 
                else if ((chance > 90) && chance < 99) msgText = "Looks like you heard\na difference.";
                else if (chance < 90) msgText = "Not bad.";

				msgBrush = System.Windows.Media.Brushes.ForestGreen;
			}

			// Restart correct amount
			if (chance < 90.0)
			{
				Restart();
			}
			else
			{
				Restart();

                // Least 3 true
                if (tries > 3)
                    MessageBox.Show(String.Format("You win with a {0:0.###}% chance you're not guessing!", chance), "Solid");

                if ((tries == 40) || (tries == 240) || (tries == 1240) || (tries == 1844))
                    MessageBox.Show(String.Format("You win by guessing."), "Wait what??");

                if ((tries == 35) || (tries == 245) || (tries == 1245) || (tries == 1791))
                    MessageBox.Show(String.Format("You are doing something funky."), "Not bad.");
            }

            // Loser, whatever the confidence
            if (tries == 75)
            {
                MessageBox.Show(String.Format("Give up! Go home!"), "Loser");
                // After 75 tries the counts start again from zero.
                tries = 0;
                win = 0;
                initMessage();
            }
		}

		private void ButtonXisB_Click(object sender, RoutedEventArgs e)
		{
			// Count the answer if X was B
			if (activeConfig != selectedConfigA)
				win++;

			// Same 50/50 draw as in ButtonXisA_Click, made only after this round's answer has been
			// scored.
			if (rand.Next(2) > 0)
			{
				activeConfig = selectedConfigA;
			}
			else
			{
				activeConfig = selectedConfigB;
			}

			// Apply the randomly picked A or B configuration
			activeConfig.Apply();

			// Start next round
			tries++;
            // Percentage scale, matching the thresholds used below.
            var chance = testConfidence(win, tries) * 100.0;
            confidence = string.Format("{0:0.###}%\n\n{1}", chance,
                   (chance >= 90) ? "You're not\njust lucky." : ((chance >= 70) ? "Not bad." : "You were\nlucky."));

			// Update number
			if (tries == 0)
			{
				msgText = "Tested X is: ------";
				msgBrush = System.Windows.Media.Brushes.Black;
			}
			else if (tries == 1 && win == 1)
			{
				msgText = "You got it right.\n\nCan you do it again?";
				msgBrush = System.Windows.Media.Brushes.Blue;
			}
			else if (tries == 2)
			{
				msgText = "The second time\nis not a charm.";
				msgBrush = System.Windows.Media.Brushes.Blue;
			}
			else if (tries == 3)
			{
				msgText = "Are you guessing?";
				msgBrush = System.Windows.Media.Brushes.Orange;
			}
			else if (chance < 50)
			{
				msgText = "Right back to guessing.";
				msgBrush = System.Windows.Media.Brushes.Orange;
			}
			else if (tries > 3 && chance >= 50)
			{
				msgText = "Not bad.";
				msgBrush = System.Windows.Media.Brushes.ForestGreen;
			}

			// Restart or not
			if (chance < 90.0)
			{
				Restart();
			}
			else
			{
				Restart();

                // Least 3 true
                if (tries > 3)
                    MessageBox.Show(String.Format("You win with a {0:0.###}% chance you're not guessing!", chance), "Solid");

                if ((tries == 40) || (tries == 240) || (tries == 1240) || (tries == 1844))
                    MessageBox.Show(String.Format("You win by guessing."), "Wait what??");

                if ((tries == 35) || (tries == 245) || (tries == 1245) || (tries == 1791))
                    MessageBox.Show(String.Format("You are doing something funky."), "Not bad.");
            }

            // Loser, whatever the confidence
            if (tries == 75)
            {
                MessageBox.Show(String.Format("Give up! Go home!"), "Loser");
                tries = 0;
                win = 0;
                initMessage();
            }
		}

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            // Returns false and raises nothing when the value is unchanged, so bindings are not
            // refreshed needlessly.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void selectedConfigA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps A and B on different entries by moving B to the next index, wrapping at the
            // end: with 3 configs, index 2 moves to 0. Setting B raises B's handler, which finds
            // the indices now differ and stops. With one config, (0 + 1) % 1 is 0, so the two stay
            // equal.
            if (configComboA.SelectedIndex == configComboB.SelectedIndex)
                configComboB.SelectedIndex = (configComboB.SelectedIndex + 1) % configs.Count;
            updateSetup();
        }

        private void selectedConfigB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirror of the A handler: it moves A instead, wrapping the same way.
            if (configComboB.SelectedIndex == configComboA.SelectedIndex)
                configComboA.SelectedIndex = (configComboA.SelectedIndex + 1) % configs.Count;
            updateSetup();
        }

        /// <summary>
        /// Refreshes the cached configs after any selection change; the comparison controls work
        /// only when both combos hold an item.
        /// </summary>
        private void updateSetup()
        {
            selectedConfigA = configComboA.SelectedItem as Config;
            selectedConfigB = configComboB.SelectedItem as Config;
            // A new pair needs a new X drawn from it.
            drawX();

            if (configComboA.SelectedItem != null && configComboB.SelectedItem != null)
                playPanel.IsEnabled = true;
            else
                playPanel.IsEnabled = false;
        }

		/// <summary>
		/// Unlike the end-of-round restart, this also clears the win and try counts.
		/// </summary>
		private void ButtonRestart_Click(object sender, RoutedEventArgs e)
		{
			Restart();

			tries = 0;
			win = 0;

            initMessage();
		}

        #region HelperFunctions
        /// <summary>
        /// The licence mode found at start: 2 is full; in any other mode the panel stays disabled.
        /// </summary>
        int getMode()
        {
            return LicenseScope.Mode;
        }

        /// <summary>
        /// Draws the X of the round that starts, from the selected pair, so the first answer is
        /// scored against a real X; it is not played until the user asks for it.
        /// </summary>
        void drawX()
        {
            if (rand.Next(2) > 0)
                activeConfig = selectedConfigA;
            else
                activeConfig = selectedConfigB;
        }

        void initMessage()
        {
            confidence = "";
            msgText = "Tested X is: ------";
            msgBrush = System.Windows.Media.Brushes.Black;
        }

        /// <summary>
        /// Starts the listening of a new round on its X; the counts are kept.
        /// </summary>
        void Restart()
        {
            activeConfig.Apply();
        }

        /// <summary>
        /// The probability that fewer than win right answers come from guessing (each try right
        /// with chance 0.5): the sum of C(tries, k) / 2^tries for k below win. 8 of 8 gives
        /// 255/256 = 0.996, 5 of 10 gives 386/1024 = 0.377. Worked in logarithms so 2^tries
        /// beyond the double range still divides; no right answer gives Log(0), so 0.
        /// </summary>
        double testConfidence(int win, int tries)
        {
            BigInteger triesFact = fact(tries, 1);
            BigInteger sum = 0;
            for (int k = 0; k < win; k++)
                sum += triesFact / (fact(k, 1) * fact(tries - k, 1));
            return Math.Exp(BigInteger.Log(sum) - tries * Math.Log(2));
        }

        /// <summary>
        /// Factorial with an accumulator: fact(x, 1) is x!, for example fact(5, 1) = 120, and both
        /// 0 and 1 return y unchanged. BigInteger keeps large x from overflowing, but each step
        /// adds a stack frame.
        /// </summary>
        BigInteger fact(BigInteger x, BigInteger y)
        {
            if ((x == 0) || (x == 1))
                return y;
            else
                return (fact(x - 1, y * x));
        }

        /// <summary>
        /// Each step passes C(x, y) · 0.5^(x − y) as prev. For example, with x = 4 and y = 1 that
        /// is 4 · 0.125 = 0.5. The recursion stops with 1 once y reaches x, and it is cut off with
        /// 0 as soon as win falls below prev.
        /// </summary>
        double bin(int x, int y, double prev)
        {
            if ((win == prev) || (win > prev))
            {
                if (x == y)
                    return 1.000000000000000;
                else
                    return bin(x, y + 1, (Math.Pow(0.500000000000000, x - y) * ((double)fact(x, 1) / (double)(fact(y, 1) * fact(x - y, 1))))) + 1;
            }
            else
                return 0;
        }
        #endregion
    }
}
