/*
 * Accepts a WCF user name and password only when one OperatorSet row has both. Otherwise it throws
 * a FaultException, which refuses the call; each check opens its own context.
 */
using System.IdentityModel.Selectors;
using System.Linq;
using System.ServiceModel;
using Selriren.Zalvinia.TachoDataService.DataModel;

namespace Selriren.Zalvinia.Operator.Server
{
    /// <summary>
    /// Lets in the operators whose login and password are in OperatorSet.
    /// </summary>
    public class OperatorValidator : UserNamePasswordValidator
    {
        public override void Validate(string userName, string password)
        {
            using (var db = new TachoDataEntities())
            {
                if (!db.OperatorSet.Any(o => o.Login == userName && o.Password == password))
                {
                    throw new FaultException("Неверное имя пользователя или пароль.");
                }
            }
        }
    }
}
