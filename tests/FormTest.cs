/*
 * Runs the example person form as a modal dialog through FormHost.RunForm, which blocks until the
 * dialog closes. A WinForms Timer on the same thread scripts the user: each tick runs the next
 * queued step on the last open form, which may be a message box raised by the form. The server
 * state is checked after RunForm returns: the attribute values of the object with oid 1:1, and the
 * number of locks still held. The last test builds the designer form directly and drives its
 * SelectionFrame with mouse events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppServer;
using de.talviza.pd.janusServerProxy;
using Example;
using Xunit;

namespace Tests
{
	// F1: JForm on the stand-in server, driven while its modal dialog runs; F2: the SelectionFrame's resize rules.
	public class FormTest
	{
		private readonly ClientInfoImpl client;
		private readonly Server server;
		private readonly IPDObject anna;

		public FormTest()
		{
			server = Model.Create(out client);
			// The same object the form edits, read through the server's class, so later reads see
			// what the form committed.
			anna = server.getPDClass().ptr("1:1", client);
		}

		private static TextBox Field(Form form, string text)
		{
			return Helpers.All(form).OfType<TextBox>().First(t => t.Text == text);
		}

		private static void Click(Form form, string buttonText)
		{
			// Clicked after the timer tick returns, so the timer goes on ticking in a message box's loop.
			Button button = Helpers.All(form).OfType<Button>().First(b => b.Text == buttonText);
			form.BeginInvoke((Action)button.PerformClick);
		}

		/// <summary>Shows the example's person form; each timer tick runs the next step on the top-most open form.</summary>
		private void ShowForm(params Action<Form>[] steps)
		{
			Queue<Action<Form>> queue = new Queue<Action<Form>>(steps);
			Exception failure = null;
			Timer timer = new Timer { Interval = 300 };
			timer.Tick += (s, e) => {
				Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
				// Ticks that fire before the dialog is shown do nothing.
				if (top == null)
					return;
				try {
					// Once a step has thrown, or no steps are left, each tick closes the top form.
					// This lets a message box's loop end and RunForm return, so a failure surfaces
					// instead of the test hanging.
					if (failure == null && queue.Count > 0) {
						queue.Dequeue()(top);
						// A step never closes anything itself, so the tick after a click finds
						// either the message box or no form at all.
						return;
					}
				}
				catch (Exception ex) {
					failure = ex;
				}
				top.Close();
			};
			timer.Start();
			try {
				FormHost.RunForm(server, client, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "person-form.xml"), "1:1");
			}
			finally {
				// Disposing stops the ticks, so none reach a later test's forms.
				timer.Dispose();
			}
			if (failure != null)
				throw new Exception("a step failed", failure);
			// A step left over means the dialog closed before the script expected, for example
			// when OK closed the form without the expected message box.
			Assert.Empty(queue);
		}

		[Fact]
		public void OkCommitsChangedField()
		{
			ShowForm(form => {
				Assert.Equal("Person bearbeiten", form.Text);
				Assert.Equal("41", Field(form, "41").Text);
				ComboBox status = Helpers.All(form).OfType<ComboBox>().Single();
				Assert.Contains("new", status.Items.Cast<string>());
				Assert.Equal("active", status.SelectedItem);
				Field(form, "41").Text = "50";
				status.SelectedItem = "retired";
				Click(form, "OK");
			});
			Assert.Equal("50", anna.getAttribute("age"));
			Assert.Equal("retired", anna.getAttribute("status"));
			// No lock is left after OK, so the form released its lock on commit.
			Assert.Equal(0, server.LockCount);
		}

		[Fact]
		public void CancelLeavesObjectAsItWas()
		{
			ShowForm(form => {
				Field(form, "41").Text = "50";
				Click(form, "Abbrechen");
			});
			Assert.Equal("41", anna.getAttribute("age"));
			Assert.Equal(0, server.LockCount);
		}

		[Fact]
		public void RefusedCommitKeepsDialogAndTransaction()
		{
			TextBox name = null;
			ShowForm(
				form => {
					name = Field(form, "Anna");
					name.Text = "";
					Click(form, "OK");
				},
				messageBox => {
					Assert.False(name.IsDisposed);
					Assert.Equal("Anna", anna.getAttribute("name"));
					Assert.Equal(1, server.LockCount);
					messageBox.Close();
				},
				form => {
					name.Text = "Anne";
					Click(form, "OK");
				});
			Assert.Equal("Anne", anna.getAttribute("name"));

			// With the lock held elsewhere the form shows the object, and OK writes nothing.
			IPDClass pdClass = server.getPDClass();
			Assert.True(pdClass.createLock(anna, LockMode.LockAll, pdClass.newLockGroup(), client));
			ShowForm(
				form => {
					Field(form, "41").Text = "50";
					Click(form, "OK");
				},
				messageBox => messageBox.Close(),
				form => Click(form, "Abbrechen"));
			Assert.Equal("41", anna.getAttribute("age"));
			// The one lock left is the test's own. The form neither wrote the age nor released
			// that lock.
			Assert.Equal(1, server.LockCount);
		}

		[Fact]
		public void ResizeKeepsAspectRatioAndHonoursVeto()
		{
			using (Form form = FormHost.CreateDesigner()) {
				form.Show();
				DesignSurface surface = (DesignSurface)form.Controls[0];
				Control button = surface.Controls[0], label = surface.Controls[1];

				// The FlatButton (40,40 100x30) keeps its aspect ratio: drag its south-east pad.
				surface.Select(button);
				// The press lands just outside the corner at 140,70. The drag moves it 60 right
				// and 20 down: the height becomes 30+20=50 and the width 50*100/30, about 166.7,
				// expected as 167.
				surface.Frame.handleMouseDown(surface, new MouseEventArgs(MouseButtons.Left, 1, 141, 71, 0));
				surface.RaiseMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 201, 91, 0));
				surface.RaiseMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 201, 91, 0));
				Assert.Equal(new Rectangle(40, 40, 167, 50), button.Bounds);

				// The label (200,120 120x40) would become 20 wide, which the Resizing handler refuses.
				surface.Select(label);
				// The corner is at 320,160. A move of 100 left and 10 down would make the label 20
				// wide and 50 high; the refusal must leave it unchanged.
				surface.Frame.handleMouseDown(surface, new MouseEventArgs(MouseButtons.Left, 1, 321, 161, 0));
				surface.RaiseMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 221, 171, 0));
				surface.RaiseMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 221, 171, 0));
				Assert.Equal(new Rectangle(200, 120, 120, 40), label.Bounds);
				Assert.False(surface.Frame.InResizeMode);
			}
		}
	}
}
