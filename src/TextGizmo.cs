/*
 * Defines text-label records with size, position and color, kept in a shared static list.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextGizmo
{
	public static List<TextData> data;

	public class TextData
	{
		public string text;
		public int size;
		public Vector3 position;
		public Color color;
	}

	public static void DrawText(string text, Vector3 position, int size = 16)
	{
		if (data == null) data = new List<TextData>();
		data.Add(new TextData { text = text, size = size, position = position, color = Gizmos.color });
	}
}
