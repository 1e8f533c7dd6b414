/*
 * Declares the COM interface for the proxy's session setup and application calls, passing arrays
 * and outputs as object so COM clients can hand over variants.
 */
namespace KactusBridge
{
    using System;
    using System.Runtime.InteropServices;

    [GuidAttribute("D7ABDDE5-B2BA-4141-87CD-81AB461FA7CF")] //Ingresar guid diferente cada nueva capa masiva
    [ComVisible(true)]
    public interface IAppServerProxy //Nombre interface.
    {
        /// <summary>
        /// Must be called first: it creates the channel that every other member of this interface
        /// uses.
        /// </summary>
        void Set_Appserver(string servidor, string servicio);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
