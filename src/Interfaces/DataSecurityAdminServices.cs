/*
 * COM-exposed admin entry point that implements two interface versions over DataSecurity.Services
 * instances. The older ManageUser path works through the services of the caller-supplied admin
 * object. Every newer member goes through this object's own services field, which must be set
 * before those members are called. The pointer-typed properties turn unmanaged function pointers
 * into typed delegates and store them as callbacks on that services object. The remaining newer
 * members forward to the services object and pass its results back as integers.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Globalization;

namespace Selvera.SharedComponents.Interfaces
{
    [ComVisible(true)]
    [Guid("802DEC16-C255-4C3C-8781-38B9BB8A2F28")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class DataSecurityAdminServices : IDataSecurityAdmin_v3_0_1_0, IDataSecurityAdmin_v4_5_0_x
    {
        [ComVisible(false)]
        internal DataSecurity.Services services;

        bool IDataSecurityAdmin_v3_0_1_0.ManageUser(IAdmin_v3_0_1_0 iAdmin, string culture, bool startNewUser, bool passwordRequired)
        {
            // iAdmin must implement IPermission_v3_0_1_0 and also be a DataSecurityClientServices,
            // otherwise the as-casts yield null and the calls throw. Non-administrators get false
            // and nothing changes.
            if (!((iAdmin as IPermission_v3_0_1_0).IsAdministrator())) return false;

            // Sets both the formatting culture and the UI culture on the calling thread so that
            // text follows the requested culture. The change stays on that thread after return,
            // and an unknown culture name throws.
            var currentCulture = CultureInfo.CreateSpecificCulture(culture);
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            if (startNewUser)
            {
                // Creating a user counts as success only for a positive result, while managing
                // users and groups also accepts zero. The cache is refreshed only after success.
                if((iAdmin as DataSecurityClientServices).services.CreateUser(null) > 0)
                {
                    (iAdmin as DataSecurityClientServices).services.RefreshCache();
                    return true;
                }
                return false;
            }
            if ((iAdmin as DataSecurityClientServices).services.ManageUsersAndGroups(null) >= 0)
            {
                (iAdmin as DataSecurityClientServices).services.RefreshCache();
                return true;
            }
            return false;
        }

        unsafe void* IDataSecurityAdmin_v4_5_0_x.GroupNew
        {
            // The getter returns null, so the property is write-only in effect. The setter wraps
            // the given pointer as a GroupNewDelegate, and the sibling properties below follow the
            // same pattern with their own delegate types.
            get { return null; }
            set
            {
                this.services.GroupNewCallback = Marshal.GetDelegateForFunctionPointer(new IntPtr(value),
                    typeof(DataSecurity.GroupNewDelegate)) as DataSecurity.GroupNewDelegate;
            }
        }

        unsafe void* IDataSecurityAdmin_v4_5_0_x.GroupProperties
        {
            get { return null; }
            set
            {
                this.services.GroupPropertiesCallback = Marshal.GetDelegateForFunctionPointer(new IntPtr(value),
                    typeof(DataSecurity.GroupPropertiesDelegate)) as DataSecurity.GroupPropertiesDelegate;
            }
        }

        unsafe void* IDataSecurityAdmin_v4_5_0_x.GroupDelete
        {
            get { return null; }
            set
            {
                this.services.GroupDeleteCallback = Marshal.GetDelegateForFunctionPointer(new IntPtr(value),
                    typeof(DataSecurity.GroupDeleteDelegate)) as DataSecurity.GroupDeleteDelegate;
            }
        }

        unsafe void* IDataSecurityAdmin_v4_5_0_x.UserNew
        {
            get { return null; }
            set
            {
                this.services.UserNewCallback = Marshal.GetDelegateForFunctionPointer(new IntPtr(value),
                    typeof(DataSecurity.UserNewDelegate)) as DataSecurity.UserNewDelegate;
            }
        }

        unsafe void* IDataSecurityAdmin_v4_5_0_x.UserProperties
        {
            get { return null; }
            set
            {
                this.services.UserPropertiesCallback = Marshal.GetDelegateForFunctionPointer(new IntPtr(value),
                    typeof(DataSecurity.UserPropertiesDelegate)) as DataSecurity.UserPropertiesDelegate;
            }
        }

        unsafe void* IDataSecurityAdmin_v4_5_0_x.UserDelete
        {
            get { return null; }
            set
            {
                this.services.UserDeleteCallback = Marshal.GetDelegateForFunctionPointer(new IntPtr(value),
                    typeof(DataSecurity.UserDeleteDelegate)) as DataSecurity.UserDeleteDelegate;
            }
        }

        int IDataSecurityAdmin_v4_5_0_x.Initialize()
        {
            services.Initialize();
            return 0;
        }
        int IDataSecurityAdmin_v4_5_0_x.Store()
        {
            throw new NotImplementedException("Store not implemented yet.");
        }
        int IDataSecurityAdmin_v4_5_0_x.GetUsers([MarshalAs(UnmanagedType.LPArray)] out StructUser_v4_5_0_x[] users)
        {
            // Copies the id, name and admin flag of each cached user into a new array and returns
            // its length. For example, three cached users give a three-element array and 3.
            var userCache = services.GetUsers();
            users = new StructUser_v4_5_0_x[userCache.Count];
            for (int i = 0; i < userCache.Count; i++)
            {
                users[i].UserId = userCache[i].GetId();
                users[i].UserName = userCache[i].GetName();
                users[i].IsAdmin = userCache[i].IsAdmin();
            }
            return userCache.Count;
        }
        int IDataSecurityAdmin_v4_5_0_x.ManageGroups()
        {
            return services.ManageGroups(null);
        }
        int IDataSecurityAdmin_v4_5_0_x.ManageUsers()
        {
            return services.ManageUsers(null);
        }
    }
}
