/*
 * Stateless helpers for export. They classify binding paths, test for null or DBNull, reduce a
 * brush to one colour and blend colours over a background, and convert 96-dpi pixels to twips and
 * points. They also collect style setter values into property bags and merge those bags, and check
 * font style and weight. Each method stands alone; none keeps state between calls.
 */
using C1.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;

namespace C1.WPF.DataGrid.Excel {
	internal static class ExportUtils {
		public enum BindingPathComplexity {
			Empty,
			SingleProperty,
			PropertyChain,
			Complex
		}

		/// <summary>
		/// Scans the path once: '/' or '[' returns Complex at once, so "A.B[0]" is Complex even
		/// though it has a dot.
		/// </summary>
		public static BindingPathComplexity GetBindingPathComplexity(string path) {
			if (string.IsNullOrEmpty(path)) {
				return BindingPathComplexity.Empty;
			}

			bool containsDot = false;

			for (int i = 0; i < path.Length; i++) {
				switch (path[i]) {
					case '.':
						containsDot = true;
						break;
					case '/':
					case '[':
						return BindingPathComplexity.Complex;
				}
			}

			// "Name" has no dot and gives SingleProperty; "Name.First" gives PropertyChain.
			if (!containsDot) {
				return BindingPathComplexity.SingleProperty;
			}

			return BindingPathComplexity.PropertyChain;
		}

		public static bool IsAnyNull(object value) {
			return value == null || value == DBNull.Value;
		}

		/// <summary>
		/// Solid brushes give their colour; gradient brushes give the per-channel mean of their
		/// stops; other brushes, and gradients with no stops, give null.
		/// </summary>
		public static Color? BrushToColor(Brush brush) {
			if (brush == null) {
				return null;
			}

			{
				var solidBrush = brush as SolidColorBrush;
				if (solidBrush != null) {
					return solidBrush.Color;
				}
			}

			{
				var gradientBrush = brush as GradientBrush;
				if (gradientBrush != null && gradientBrush.GradientStops.Count > 0) {
					var gradientStops = gradientBrush.GradientStops;
					var averageColor = new int[4];
					foreach (GradientStop gradientStop in gradientStops) {
						Color color = gradientStop.Color;

						averageColor[0] += color.A;
						averageColor[1] += color.R;
						averageColor[2] += color.G;
						averageColor[3] += color.B;
					}
					for (int i = 0; i < averageColor.Length; i++) {
						// Integer division truncates, e.g. stops with R 255 and 0 give R 127; each
						// mean stays within 0–255, so the byte cast keeps it.
						averageColor[i] /= gradientStops.Count;
					}
					return Color.FromArgb((byte)averageColor[0], (byte)averageColor[1], (byte)averageColor[2], (byte)averageColor[3]);
				}
			}

			return null;
		}

		/// <summary>
		/// Composites the foreground over an opaque result, weighting by foreground alpha only; the
		/// background's own alpha is ignored.
		/// </summary>
		public static Color BlendColors(Color backgroundColor, Color foregroundColor) {
			if (foregroundColor.A == 0) {
				return backgroundColor;
			}
			int[] bgComponent = GetColorComponentArray(backgroundColor);
			int[] fgComponent = GetColorComponentArray(foregroundColor);
			int[] resComponent = new int[4];
			resComponent[0] = 0xFF;
			int fgAlpha = fgComponent[0];
			int bgAlpha = 0xFF - fgAlpha;
			for (int i = 1; i < 4; i++) {
				// E.g. foreground R 255 at alpha 128 over background R 0: (255*128 + 0*127)/255 =
				// 128.
				resComponent[i] = (fgComponent[i] * fgAlpha + bgComponent[i] * bgAlpha) / 0xFF;
			}
			return GetColorFromComponents(resComponent);
		}
		
		private static int[] GetColorComponentArray(Color color) {
			int[] res = new int[4];
			res[0] = color.A;
			res[1] = color.R;
			res[2] = color.G;
			res[3] = color.B;
			return res;
		}

		private static Color GetColorFromComponents(params int[] components) {
			if (components.Length != 4) {
				throw new ArgumentException();
			}
			return Color.FromArgb((byte)components[0], (byte)components[1], (byte)components[2], (byte)components[3]);
		}

		public static double PixelsToTwips(double pixels) {
			// 1440 twips and 96 pixels per inch, so 96 pixels give 1440 twips.
			return pixels * 1440.0 / 96.0;
		}

		/// <summary>
		/// Converts pixels measure value to points.
		/// </summary>
		/// <param name="pixels">Size in pixels.</param>
		/// <returns>Size in points.</returns>
		public static double PixelsToPoints(double pixels) {
			// E.g. 96 pixels give 72 points.
			return pixels * 72.0 / 96.0;
		}

		/// <summary>
		/// Returns an empty bag for a null style; setters that are not plain Setter objects are
		/// skipped, and a later setter for the same name overwrites an earlier one.
		/// </summary>
		public static Dictionary<string, object> GetStyleProperties(IList<string> propertyNames, Style style) {
			var propertyBag = new Dictionary<string, object>();
			if (style == null) {
				return propertyBag;
			}
			foreach (var setterBase in style.Setters) {
				var setter = setterBase as Setter;
				if (setter == null) {
					continue;
				}
				var propertyName = setter.Property.Name;
				if (propertyNames.Contains(propertyName)) {
					propertyBag[propertyName] = setter.Value;
				}
			}
			return propertyBag;
		}
		public static Dictionary<string, object> MergePropertyBags(params Dictionary<string, object>[] propertyBags) {
			var mergedBag = new Dictionary<string, object>();
			if (propertyBags.Length == 0) {
				return mergedBag;
			}
			if (propertyBags.Length == 1) {
				// A single bag is returned as the same instance, not a copy, so changes to the
				// result reach the caller's bag.
				return propertyBags[0];
			}
			// Bags are applied in order, so a key in a later bag overrides the same key in an
			// earlier one.
			foreach (var propertyBag in propertyBags) {
				foreach (var pair in propertyBag) {
					mergedBag[pair.Key] = pair.Value;
				}
			}
			return mergedBag;
		}

		public static bool TryGetStyleValue<TValue>(string propertyName, Style style, out TValue value) {
			value = default(TValue);
			if (style == null) {
				return false;
			}
			// Scanning backwards makes the last matching setter win; a setter whose value is not a
			// TValue is passed over and the search continues toward earlier setters.
			for (int i = style.Setters.Count - 1; i >= 0; --i) {
				var setter = style.Setters[i] as Setter;
				if (setter == null) {
					continue;
				}
				var name = setter.Property.Name;
				if (name == propertyName && setter.Value is TValue) {
					value = (TValue) setter.Value;
					return true;
				}
			}
			return false;
		}

		public static bool IsItalic(FontStyle? fontStyle) {
			return fontStyle.HasValue && fontStyle.Value == FontStyles.Italic;
		}

		public static bool IsBold(FontWeight? fontWeight) {
			// Only the listed weights count as bold, including Medium; Normal or a null weight
			// gives false.
			if (fontWeight.HasValue) {
				return new[] {
					FontWeights.Black,
					FontWeights.Bold,
					FontWeights.DemiBold,
					FontWeights.ExtraBlack,
					FontWeights.ExtraBold,
					FontWeights.Heavy, 
					FontWeights.Medium, 
					FontWeights.SemiBold, 
					FontWeights.UltraBlack,
					FontWeights.UltraBold
				}.Contains(fontWeight.Value);
			}
			return false;
		}

		/// <summary>
		/// Adds font properties to <paramref name="propertyBag"/>.
		/// </summary>
		/// <param name="control">Element to extract styles from.</param>
		/// <param name="propertyBag">Dictionary that receives font styles keyed by corresponding property name.</param>
		public static void AddFontPropertiesToBag(Control control, Dictionary<string, object> propertyBag) {
			// Entries already in the bag under the same keys are overwritten.
			if (control == null || propertyBag == null) {
				return;
			}
			propertyBag[Extensions.GetPropertyPath<Control>(c => c.FontFamily)] = control.FontFamily;
			propertyBag[Extensions.GetPropertyPath<Control>(c => c.FontSize)] = control.FontSize;
			propertyBag[Extensions.GetPropertyPath<Control>(c => c.FontStretch)] = control.FontStretch;
			propertyBag[Extensions.GetPropertyPath<Control>(c => c.FontStyle)] = control.FontStyle;
			propertyBag[Extensions.GetPropertyPath<Control>(c => c.FontWeight)] = control.FontWeight;
		}

		public static Nullable<T> ToNullable<T>(object value)
			where T : struct {
			// Only a boxed T matches; a boxed int asked for as double gives null rather than a
			// conversion.
			if (value is T) {
				return (T)value;
			}
			return null;
		}
	}
}
