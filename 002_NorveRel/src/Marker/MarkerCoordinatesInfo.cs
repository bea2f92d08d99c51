namespace NorveRel.Marker
{
    using Qualara.Common;

    using System.Data.SQLite;

    /// <summary>
    /// Работа с координатами маркера и расчеты координат в единицах cM.
    /// </summary>
    public class MarkerCoordinatesInfo
    {
        // { Стартовая и конечная позиции маркера
        /// <summary>
        /// Начальная позиция маркера в cM (значение м.б. не определено).
        /// </summary>
        public float? Start { get; set; }

        /// <summary>
        /// Конечная позиция маркера в cM (значение м.б. не определено).
        /// </summary>
        public float? End { get; set; }

        // }
    }
}
