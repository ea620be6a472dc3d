using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Xunit;

using SolneLio.DesktopSharing;

namespace SolneLioDesktopSharing.Tests
{
	/// <summary>
	/// Starts the program once for the whole run, through its own Main on a UI thread of its own,
	/// and runs test code on that thread.
	/// </summary>
	internal static class TheProgram
	{
		private static Form mainForm;

		public static Form MainForm
		{
			get
			{
				lock (typeof(TheProgram))
				{
					if (mainForm == null)
					{
						Thread uiThread = new Thread(() => typeof(DesktopSharingForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
						uiThread.SetApartmentState(ApartmentState.STA);
						uiThread.IsBackground = true;
						uiThread.Start();
						mainForm = WaitFor(() => Application.OpenForms.OfType<DesktopSharingForm>().FirstOrDefault(form => form.Visible), 30000);
						Assert.NotNull(mainForm);
						// Ends the program's message loop before Mono aborts its thread at exit, in
						// the middle of a paint that then fails the run.
						AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
						{
							mainForm.Invoke(new Action(Application.ExitThread));
							uiThread.Join(10000);
						};
					}
					return mainForm;
				}
			}
		}

		public static void Start()
		{
			Assert.NotNull(MainForm);
		}

		public static T OnUi<T>(Func<T> function)
		{
			return (T) MainForm.Invoke(function);
		}

		public static void OnUi(Action action)
		{
			MainForm.Invoke(action);
		}

		/// <summary>
		/// Queues the action on the UI thread without waiting for it, as a click that opens a modal
		/// dialog must be.
		/// </summary>
		public static void Post(Action action)
		{
			MainForm.BeginInvoke(action);
		}

		public static Form WaitForForm(Func<Form, bool> match)
		{
			return WaitFor(() => OnUi(() => Application.OpenForms.Cast<Form>().FirstOrDefault(match)), 10000);
		}

		public static MenuItem MenuItem(string text)
		{
			return MainForm.Menu.MenuItems.Cast<MenuItem>().SelectMany(menu => menu.MenuItems.Cast<MenuItem>()).Single(item => item.Text == text);
		}

		/// <summary>
		/// Polls until the function gives a value other than its type's default, or the time is up.
		/// </summary>
		public static T WaitFor<T>(Func<T> function, int milliseconds)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
			T value = function();
			while (Equals(value, default(T)) && DateTime.UtcNow < end)
			{
				Thread.Sleep(50);
				value = function();
			}
			return value;
		}
	}
}
