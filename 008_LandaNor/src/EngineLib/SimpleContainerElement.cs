using System.Drawing;

namespace LandaNor.EngineLib
{
    /// <summary>
    /// Базовое графическое представление контейнерного элемента, в котором прямоугольник (скрытый) в родительском контейнере
    /// задает область расположения, одна кисть - закраска элемента (в т.ч. имеет определенный отступ от границы), другая кисть - закраска подсвеченного элемента
    /// вся область рендеруется этими кистями.
    /// </summary>
    public class SimpleContainerElement : BaseElement
    {
        /// <summary>
        /// Brushes and pen start null until set; children read them as they are.
        /// </summary>
        public SimpleContainerElement() { }

        public SimpleContainerElement(RectangleF rectInParent) : base(rectInParent) { }

        /// <summary>
        /// Кисть элемента
        /// </summary>
        public Brush BrushElementFill { get; set; }

        /// <summary>
        /// Кисть подсвеченного элемента
        /// </summary>
        public Brush BrushElementHighlight { get; set; }

        /// <summary>
        /// Перо границы
        /// </summary>
        public Pen PenElementEdge { get; set; }
    }
}
