using com.daldarix.bipdef;


namespace com.daldarix.biparser.dalifile.dalelements
{
    //--------------------------------------------------------------------------
    // ArrayElement
    //--------------------------------------------------------------------------
    public class ArrayElement : Element
    {
        //=======================================================================
        public ArrayElement(Definition definition, Element parent, Definition itemkind)
            : base(definition, parent)
        {
        }

    }

}
