/*
 * Holds the relative JSON endpoint names for verifying a login, creating and searching products,
 * and closing a session.
 */
using System;

namespace EMSWrapperProject
{
    class EMSURLConstants
    {
        public const String VERIFY_LOGIN_URL = "verifyLogin.json";
        public const String CREATE_PRODUCT_URL = "createProduct.json";
        public const String SEARCH_PRODUCT_URL = "searchProducts.json";
        public const String CLOSESESSION_URL = "closeSession.json";
    }
}
