/* Stand-in for Enky_LC.dll, the native driver of the Enky licence dongle: there is no dongle,
   so every call answers FIND_DEVICE_FAILED (2) and no serial number is ever reported. */
#define FIND_DEVICE_FAILED 2

int LC_open(int vendor, int index, unsigned long long *handle) { return FIND_DEVICE_FAILED; }
int LC_close(unsigned long long handle) { return FIND_DEVICE_FAILED; }
int LC_passwd(unsigned long long handle, int type, unsigned char *passwd) { return FIND_DEVICE_FAILED; }
int LC_read(unsigned long long handle, int block, unsigned char *buffer) { return FIND_DEVICE_FAILED; }
int LC_write(unsigned long long handle, int block, unsigned char *buffer) { return FIND_DEVICE_FAILED; }
int LC_encrypt(unsigned long long handle, unsigned char *plaintext, unsigned char *ciphertext) { return FIND_DEVICE_FAILED; }
int LC_decrypt(unsigned long long handle, unsigned char *ciphertext, unsigned char *plaintext) { return FIND_DEVICE_FAILED; }
int LC_set_passwd(unsigned long long handle, int type, unsigned char *newpasswd, int retries) { return FIND_DEVICE_FAILED; }
int LC_change_passwd(unsigned long long handle, int type, unsigned char *oldpasswd, unsigned char *newpasswd) { return FIND_DEVICE_FAILED; }
int LC_get_hardware_info(unsigned long long handle, void *info) { return FIND_DEVICE_FAILED; }
int LC_get_software_info(void *info) { return FIND_DEVICE_FAILED; }
int LC_hmac(unsigned long long handle, unsigned char *text, int textlen, unsigned char *digest) { return FIND_DEVICE_FAILED; }
int LC_hmac_software(unsigned char *text, int textlen, unsigned char *key, unsigned char *digest) { return FIND_DEVICE_FAILED; }
int LC_update(unsigned long long handle, unsigned char *buffer) { return FIND_DEVICE_FAILED; }
