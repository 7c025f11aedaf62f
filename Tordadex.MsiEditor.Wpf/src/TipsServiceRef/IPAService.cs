using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Tordadex.MsiEditor.Wpf.TipsServiceRef 
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "TipsServiceRef.IPAService", CallbackContract = typeof(IPAServiceCallback))]
    public interface IPAService {
        
        [OperationContractAttribute(Action="http://tempuri.org/IPAService/ShowMsiTableTips", ReplyAction="http://tempuri.org/IPAService/ShowMsiTableTipsResponse")]
        FindAdviceResult[] ShowMsiTableTips(
                    string accessToken, 
                    string refreshToken, 
                    UserAccountType accountType, 
                    string applicationCode, 
                    string[] msiTableNameList);
        
        [OperationContractAttribute(Action="http://tempuri.org/IPAService/SubmitTableAdvice", ReplyAction="http://tempuri.org/IPAService/SubmitTableAdviceResponse")]
        bool SubmitTableAdvice(
                    string accessToken, 
                    string refreshToken, 
                    UserAccountType accountType, 
                    string applicationCode, 
                    string[] msiTableNameList, 
                    Advice advice);
        
        [OperationContractAttribute(Action="http://tempuri.org/IPAService/GetMsiTables", ReplyAction="http://tempuri.org/IPAService/GetMsiTablesResponse")]
        MsiTable[] GetMsiTables(
                    string accessToken, 
                    string refreshToken, 
                    UserAccountType accountType);
        
        [OperationContractAttribute(Action="http://tempuri.org/IPAService/GetUserPermissions", ReplyAction="http://tempuri.org/IPAService/GetUserPermissionsResponse")]
        Permissions GetUserPermissions(
                    string accessToken, 
                    string refreshToken, 
                    UserAccountType accountType);
        
        [OperationContractAttribute(Action="http://tempuri.org/IPAService/Subscribe", ReplyAction="http://tempuri.org/IPAService/SubscribeResponse")]
        bool Subscribe();
        
        [OperationContractAttribute(Action="http://tempuri.org/IPAService/Unsubscribe", ReplyAction="http://tempuri.org/IPAService/UnsubscribeResponse")]
        bool Unsubscribe();
        
        [OperationContractAttribute(Action="http://tempuri.org/IPAService/Ping", ReplyAction="http://tempuri.org/IPAService/PingResponse")]
        string Ping(string name);
    }

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IPAServiceCallback {
        
        [OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IPAService/OnShowTips")]
        void OnShowTips(FindAdviceResult[] tips);
    }
}
