using System.Drawing;
using System.Windows.Forms;

namespace LandaNor.EngineLib
{
    /// <summary>
    /// Обеспечивает закраску элемента родительской кистью, в том числе подсвечивает
    /// На долю дочернего элемента оставляет только занимаемый прямоугольник и его метод рендеринга
    /// </summary>
    /// <typeparam name="T">Тип родительского контейнера</typeparam>
    public abstract class SimpleChildElement<T> : AbstractBaseElement where T : SimpleContainerElement
    {
        /// <summary>
        /// Типизированный доступ к родителю
        /// </summary>
        protected T parentHost;

        public SimpleChildElement() { }

        public SimpleChildElement(RectangleF rectInParent) : base(rectInParent) { }

        /// <summary>
        /// Keeps a typed copy of the parent; a parent that is not T leaves parentHost null.
        /// </summary>
        public override AbstractBaseElement Parent
        {
            get { return base.Parent; }
            set
            {
                base.Parent = value;
                parentHost = value as T; // обеспечиваем принципиальное требование к соотношению типов
            }
        }

        /// <summary>
        /// Запрещает установку заливки - Ребенок логически может быть только в родителя, ограничивающего кисть
        /// </summary>
        public override Brush BackBrush
        {
            // Fill always comes from the parent host and the setter is ignored; with no host of
            // type T this getter throws.
            get { return parentHost.BrushElementFill; }
            set { }
        }

        /// <summary>
        /// Запрещает установку заливки - Ребенок логически может быть только в родителя, ограничивающего кисть
        /// </summary>
        public override Brush HighlightBrush
        {
            // Same rule as BackBrush: highlight follows the parent and cannot be set here.
            get { return parentHost.BrushElementHighlight; }
            set { }
        }

        /// <summary>
        /// Запрещает установку контрола - Ребенок логически может быть только в родителя, ограничивающего кисть
        /// </summary>
        public override Control DrawingControl
        {
            // The control is always taken from the parent, null when detached; values set here are
            // dropped.
            get
            {
                if (Parent != null)
                    return Parent.DrawingControl;
                return null;
            }
            set { }
        }

        /// <summary>
        /// Z-depth within the parent's list
        /// </summary>
        public override int ZIndex
        {
            // Children report the ZIndex the list assigned when adding them.
            get { return zIndex; }
            set { zIndex = value; }
        }

        private int zIndex;
    }
}
