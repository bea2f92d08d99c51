/*
 * Contract for one part of a balloon: it exposes its width and height, has a measuring step given
 * a Graphics, and renders given a Graphics and a width.
 */
using System;
using System.Drawing;

namespace LandaNor.Balloon.RenderableItem
{
    /// <summary>
    /// Составной элемент Баллона. 
    /// </summary>
	public interface IRenderable : IEquatable<IRenderable>, IDisposable
	{
		int Width
		{
			get; 
		}

		int Height
		{
			get;
		}

		void GetMeasurements(Graphics graphics);

		void Render(Graphics graphics, int updatedWidth);

	}
}
