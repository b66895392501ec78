using System;
using System.Collections.Generic;

namespace time.track.logic
{
    /// <summary>
    /// JSON body of the ERP's "finish" call for a work sheet (folha de obra): the document, its
    /// order, the state, the machine cost and one labour line per employee. Member names are the
    /// JSON field names.
    /// </summary>
    public class FinalizarFolhaObra
    {
        public string codSeccao { get; set; }
        public string codExercicio { get; set; }
        public int numDoc { get; set; }
        public string tipoDoc { get; set; }
        public string codSeccao_encomenda { get; set; }
        public string codExercicio_encomenda { get; set; }
        public int numDoc_encomenda { get; set; }
        public string tipoDoc_encomenda { get; set; }
        public string CA_estado { get; set; }
        public string custoMaquina { get; set; }
        public List<FinalizarFolhaObraLines> linesMaoObra { get; set; }
    }

    /// <summary>
    /// One labour line of FinalizarFolhaObra: the employee's number and the hours worked.
    /// </summary>
    public class FinalizarFolhaObraLines
    {
        public string codFuncionario { get; set; }
        public string custoMaoObra { get; set; }
    }
}
