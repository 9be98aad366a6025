namespace KNmProrrBD.ServiceReference
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    /// <summary>
    /// The ConfigurationName ServiceReference.IKNmProrrWCF, not the interface name, is the contract
    /// name matched against endpoint entries in client configuration.
    /// </summary>
    [ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmProrrWCF", SessionMode=SessionMode.Required), GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IProrrateoService
    {
        [OperationContract(Action="http://kactus/IKNmProrrWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmProrrWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// Data is typed as an object array, so KNmProrr converts a DBNull value to { "" } before
        /// sending, since DBNull cannot be cast to an array.
        /// </summary>
        [OperationContract(Action="http://kactus/IKNmProrrWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmProrrWCF/AS_DataRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action="http://kactus/IKNmProrrWCF/AS_Execute", ReplyAction="http://kactus/IKNmProrrWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmProrrWCF/AS_GetParams", ReplyAction="http://kactus/IKNmProrrWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmProrrWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmProrrWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        /// <summary>
        /// Params is a ref object array here, which is why AS_GetRecords wraps any single value
        /// into an array before calling.
        /// </summary>
        [OperationContract(Action="http://kactus/IKNmProrrWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmProrrWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmProrrWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmProrrWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        /// <summary>
        /// ErrorCount and the updated OwnerData come back in the reply, and KNmProrr maps a null
        /// result to DBNull.
        /// </summary>
        [OperationContract(Action="http://kactus/IKNmProrrWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmProrrWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmProrrWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmProrrWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKNmProrrWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmProrrWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [OperationContract(Action="http://kactus/IKNmProrrWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmProrrWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action="http://kactus/IKNmProrrWCF/Generic", ReplyAction="http://kactus/IKNmProrrWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        /// <summary>
        /// Returns an int with an output array and error text, and KNmProrr treats a result of 1
        /// from this call as a failed login when reconnecting.
        /// </summary>
        [OperationContract(Action="http://kactus/IKNmProrrWCF/ProgramLogin", ReplyAction="http://kactus/IKNmProrrWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [OperationContract(Action="http://kactus/IKNmProrrWCF/GenerarRMT", ReplyAction="http://kactus/IKNmProrrWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        /// <summary>
        /// Has the same shape as ProgramLogin: the int result, the output array and the error text
        /// all come from the reply.
        /// </summary>
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IKNmProrrWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmProrrWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
