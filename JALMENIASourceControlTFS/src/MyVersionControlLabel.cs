/*
 * Wraps a runtime VersionControlLabel object, either an existing one or one built from a server,
 * name, owner, scope and comment, and reads its properties by reflection. Each PropertyInfo is
 * fetched on first access and cached per instance.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS {
	internal class MyVersionControlLabel {
		public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.VersionControlLabel);

		public readonly object Self;
		public MyVersionControlLabel(object self) {
			Self = self;
		}

		public MyVersionControlLabel(MyVersionControlServer sourceControl, string name,
			string ownerName, string scope, string comment) {
			// The constructor signature uses the runtime type of the server object itself, so the
			// lookup depends on that type being accepted as the constructor's first parameter.
			Self = SelfType
				.GetConstructor(new Type[] { sourceControl.Self.GetType(), typeof(string), typeof(string), typeof(string), typeof(string) })
				.Invoke(BindingFlags.Default, null, new object[] { sourceControl == null? null : sourceControl.Self, name,
					ownerName, scope, comment }, CultureInfo.InvariantCulture);
		}


		private PropertyInfo propertyItems;
		public MyItem[] Items {
			get {
				if (propertyItems == null) {
					propertyItems = SelfType
						.GetProperty("Items");
				}

				// The property yields an array of runtime Item objects; each is wrapped in the
				// same order, so an empty label gives an empty MyItem array.
				var val = (Array)propertyItems.GetValue(Self, null);
				var res = new MyItem[val.Length];
				var l = 0;
				foreach (var item in val) {
					res[l++] = new MyItem(item);
				}

				return res;
			}
		}

		private PropertyInfo propertyName;
		public string Name {
			get {
				if (propertyName == null) {
					propertyName = SelfType
						.GetProperty("Name");
				}

				return (string)propertyName.GetValue(Self, null);
			}
		}

		private PropertyInfo propertyOwnerName;
		public string OwnerName {
			get {
				if (propertyOwnerName == null) {
					propertyOwnerName = SelfType
						.GetProperty("OwnerName");
				}

				return (string)propertyOwnerName.GetValue(Self, null);
			}
		}

		private PropertyInfo propertyComment;
		public string Comment {
			get {
				if (propertyComment == null) {
					propertyComment = SelfType
						.GetProperty("Comment");
				}

				return (string)propertyComment.GetValue(Self, null);
			}
		}

	}
}
