-- The mail queue that KMailer.fnSendEmail writes to (connection string "quatefendb").
CREATE DATABASE IF NOT EXISTS quatefen;
USE quatefen;
CREATE TABLE IF NOT EXISTS mailqueue (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  serverurl TEXT,
  username TEXT,
  pass TEXT,
  `to` TEXT,
  subject TEXT,
  body MEDIUMTEXT,
  created DATETIME,
  additional_data TEXT,
  mailtype INT,
  reply_to VARCHAR(255),
  senders_name VARCHAR(255)
);
