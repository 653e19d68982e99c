INSERT INTO DBVersion (version, app) VALUES ('VERSION_NUMBER', 'access');
