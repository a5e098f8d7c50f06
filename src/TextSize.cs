using UnityEngine;

/// <summary>
/// Breaks a label's text at spaces into lines no wider than a world width, measuring each line
/// through the label's renderer.
/// </summary>
public class TextSize {
	TextMesh textMesh;
	Renderer renderer;

	public TextSize (TextMesh tm) {
		textMesh = tm;
		renderer = tm.GetComponent<Renderer>();
	}

	float Width (string text) {
		textMesh.text = text;
		return renderer.bounds.size.x;
	}

	public void FitToWidth (float width) {
		string[] words = textMesh.text.Split(' ');
		string fitted = string.Empty;
		string line = string.Empty;
		for (int i = 0; i < words.Length; i++) {
			if (line.Length > 0 && Width(line + " " + words[i]) > width) {
				fitted += line + "\n";
				line = words[i];
			} else {
				line = line.Length > 0 ? line + " " + words[i] : words[i];
			}
		}
		textMesh.text = fitted + line;
	}
}
