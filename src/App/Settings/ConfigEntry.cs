using System;
using System.Collections.Generic;
using System.Threading;

namespace App.Settings
{



	/// <summary>
	/// Represents an entry with or without a value.
	/// </summary>
	/// <remarks>Entries have the following format:
	/// <para> entry = value</para>
	/// </remarks>
	public partial class ConfigEntry
	{

		/// <summary>
		/// Stored as object but always read back through a string cast, so only strings may be
		/// assigned here.
		/// </summary>
		object _value;
		EntryKind _kind;
		List<ConfigEntry> _children;
		string _note;
		EventHandler<ConfigEntry.ChangeEventArgs> _changed;

		public ConfigEntry()
		{
			_note = string.Empty;
		}

		/// <summary>
		/// The value goes through the Value setter, so any handler already attached would be asked;
		/// none can be at construction time.
		/// </summary>
		public ConfigEntry(string key, string value, EntryKind kind = default(EntryKind), List<ConfigEntry> children = null) : this()
		{
			Key = key;
			Value = value;
			SetKind(kind);
			SetChildren(children);
		}

		#region "Public Properties"

		/// <summary>
		/// The key or field of the entry without the value.
		/// </summary>
		public string Key { get; set; }


		/// <summary>
		/// The value of the key/field stored in the entry
		/// </summary>
		public string Value
		{
			get { return (string)_value; }
			set
			{
				// Handlers may replace or cancel the new value through the ref argument before it
				// is stored.
				string o = value;
				OnValueChanging(ref o);
				// An unchanged value is not written again, but handlers have still been called and
				// the note has still been reset.
				if ((string)_value != o)
				{
					_value = o;
				}
			}
		}

		public EntryKind GetKind()
		{
			return _kind;
		}

		public void SetKind(EntryKind kind)
		{
			_kind = kind;
		}

		/// <summary>
		/// An entry may have child entries beneath it, which in turn may have child entries.
		/// </summary>
		public List<ConfigEntry> GetChildren()
		{
			return _children;
		}

		public void SetChildren(List<ConfigEntry> children)
		{
			_children = children;
		}

		public string GetNote()
		{
			return _note;
		}

		public void SetNote(string note)
		{
			_note = note;
		}

		/// <summary>
		/// Lock-free add: retries until no other thread has swapped the delegate between reading
		/// and writing it.
		/// </summary>
		public void AddChangedHandler(EventHandler<ChangeEventArgs> handler)
		{
			EventHandler<ChangeEventArgs> current = _changed;
			EventHandler<ChangeEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ChangeEventArgs> combined = (EventHandler<ChangeEventArgs>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref _changed, combined, previous);
			} while (current != previous);
		}

		/// <summary>
		/// Same compare-and-swap loop as adding; removing a handler that was never added leaves the
		/// list unchanged.
		/// </summary>
		public void RemoveChangedHandler(EventHandler<ChangeEventArgs> handler)
		{
			EventHandler<ChangeEventArgs> current = _changed;
			EventHandler<ChangeEventArgs> previous;
			do
			{
				previous = current;
				EventHandler<ChangeEventArgs> remaining = (EventHandler<ChangeEventArgs>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref _changed, remaining, previous);
			} while (current != previous);
		}

		#endregion

		#region "Event Procedures"

		/// <summary>
		/// Called before the value is stored. With no handlers the new value passes through and the
		/// note keeps its old text.
		/// </summary>
		protected virtual void OnValueChanging(ref string value)
		{

			EventHandler<ChangeEventArgs> handler = _changed;
			if (handler == null)
				return;

			// The proposed value is passed as the "original" and the current stored value as the
			// message.
			ChangeEventArgs e = new ChangeEventArgs(value);
			e.SetMessage((string)_value);
			handler(this, e);
			// Cancelling keeps the stored value, so the setter sees no change.
			if (e.Cancel)
				value = (string)_value;
			// The note is overwritten on every change attempt, with an empty string if no handler
			// set a detail.
			SetNote(e.GetDetail());

		}



		#endregion

		#region "Public Procedures"

		public override string ToString()
		{
			return string.Format("{0}={1}", Key, Value);
		}

		#endregion

		/// <summary>
		/// How the entry's value is edited: the input control the dialog builds for it.
		/// </summary>
		public enum EntryKind
		{
			Text = 0,
			Hide = 1,
			Number = 2,
			NumberButton = 3,
			Date = 4,
			Time = 5,
			CheckBox = 6,
			Options = 7
		}

		public class ChangeEventArgs : EventArgs
		{
			readonly string _originalValue;
			string _message;
			private bool _Cancel;
			private string _detail;
			public ChangeEventArgs(string originalValue)
			{
				_originalValue = originalValue;
				Cancel = false;
				_detail = string.Empty;
			}

			public string GetOriginalValue()
			{
				return _originalValue;
			}

			public string GetMessage()
			{
				return _message;
			}

			public void SetMessage(string message)
			{
				_message = message;
			}

			public bool Cancel
			{
				get { return _Cancel; }
				set { _Cancel = value; }
			}

			public string GetDetail()
			{
				return _detail;
			}

			public void SetDetail(string detail)
			{
				_detail = detail;
			}
		}

	}


}
