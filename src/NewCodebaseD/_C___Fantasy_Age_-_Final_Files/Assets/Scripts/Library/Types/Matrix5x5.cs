/*
 * Holds a fixed 5-by-5 grid of values of any type T in a two-dimensional array, with 25 named
 * properties that each read or write one cell. The properties and the public array share the same
 * storage, so a write through either one is seen by the other. No call order is needed: every cell
 * starts as default(T) until it is set.
 */
using BattleLogic1;

namespace SharedTypes
{
    public class Matrix5x5<T>
    {
        /// <summary>
        /// The field is public and can be reassigned. The properties index into whatever array it
        /// holds at the time, so a smaller array makes some of them throw IndexOutOfRangeException,
        /// and null makes all of them throw NullReferenceException.
        /// </summary>
        public T[,] matrix = new T[5,5];

        /// <summary>
        /// In each name, the first digit is the row and the second is the column, both counted from
        /// one. Each is one less in the array, so m11 is matrix[0, 0].
        /// </summary>
        public T m11
        {
            get { return matrix[0, 0]; }
            set { matrix[0, 0] = value; }
        }
        public T m12
        {
            get { return matrix[0, 1]; }
            set { matrix[0, 1] = value; }
        }
        public T m13
        {
            get { return matrix[0, 2]; }
            set { matrix[0, 2] = value; }
        }
        public T m14
        {
            get { return matrix[0, 3]; }
            set { matrix[0, 3] = value; }
        }
        public T m15
        {
            get { return matrix[0, 4]; }
            set { matrix[0, 4] = value; }
        }

        /// <summary>
        /// Second row, array row index 1. For example, m24 maps to matrix[1, 3].
        /// </summary>
        public T m21
        {
            get { return matrix[1, 0]; }
            set { matrix[1, 0] = value; }
        }
        public T m22
        {
            get { return matrix[1, 1]; }
            set { matrix[1, 1] = value; }
        }
        public T m23
        {
            get { return matrix[1, 2]; }
            set { matrix[1, 2] = value; }
        }
        public T m24
        {
            get { return matrix[1, 3]; }
            set { matrix[1, 3] = value; }
        }
        public T m25
        {
            get { return matrix[1, 4]; }
            set { matrix[1, 4] = value; }
        }

        public T m31
        {
            get { return matrix[2, 0]; }
            set { matrix[2, 0] = value; }
        }
        public T m32
        {
            get { return matrix[2, 1]; }
            set { matrix[2, 1] = value; }
        }
        public T m33
        {
            get { return matrix[2, 2]; }
            set { matrix[2, 2] = value; }
        }
        public T m34
        {
            get { return matrix[2, 3]; }
            set { matrix[2, 3] = value; }
        }
        public T m35
        {
            get { return matrix[2, 4]; }
            set { matrix[2, 4] = value; }
        }

        /// <summary>
        /// Fourth row, array row index 3. For example, m43 maps to matrix[3, 2].
        /// </summary>
        public T m41
        {
            get { return matrix[3, 0]; }
            set { matrix[3, 0] = value; }
        }
        public T m42
        {
            get { return matrix[3, 1]; }
            set { matrix[3, 1] = value; }
        }
        public T m43
        {
            get { return matrix[3, 2]; }
            set { matrix[3, 2] = value; }
        }
        public T m44
        {
            get { return matrix[3, 3]; }
            set { matrix[3, 3] = value; }
        }
        public T m45
        {
            get { return matrix[3, 4]; }
            set { matrix[3, 4] = value; }
        }

        public T m51
        {
            get { return matrix[4, 0]; }
            set { matrix[4, 0] = value; }
        }
        public T m52
        {
            get { return matrix[4, 1]; }
            set { matrix[4, 1] = value; }
        }
        public T m53
        {
            get { return matrix[4, 2]; }
            set { matrix[4, 2] = value; }
        }
        public T m54
        {
            get { return matrix[4, 3]; }
            set { matrix[4, 3] = value; }
        }
        /// <summary>
        /// Bottom-right cell, the highest valid index pair [4, 4] in a 5x5 array.
        /// </summary>
        public T m55
        {
            get { return matrix[4, 4]; }
            set { matrix[4, 4] = value; }
        }
    }
}
