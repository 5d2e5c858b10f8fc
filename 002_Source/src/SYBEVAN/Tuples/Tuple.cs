/*
 * Provides mutable pair and triple containers whose fields are read and reassigned through
 * properties; the triple extends the pair and passes its first two values to the pair's
 * constructor.
 */
namespace SYBEVAN.Tuples
{
    public class Tuple<T, F>
    {
        private T _first;
        private F _second;
        
        public T First
        {
            get => _first;
            set => _first = value;
        }
        public F Second
        {
            get => _second;
            set => _second = value;
        }
        
        /// <summary>
        /// Leaves both fields at their type defaults, for example 0 for an int and null for a
        /// reference type.
        /// </summary>
        public Tuple()
            : this ( default, default ) {}

        public Tuple(T first, F second)
        {
            _first  = first;
            _second = second;
        }
    }

    public class Tuple<T, F, J> : Tuple<T, F>
    {
        private J _third;
        public J Third
        {
            get => _third;
            set => _third = value;
        }
        
        public Tuple(T first, F second, J third)
            : base ( first, second )
        {
            _third = third;
        }
    }
}
